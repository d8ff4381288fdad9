using System.Net.Http;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// This test is not in the "Player" collection and may run alongside others. Url starts the
    /// server only once.
    /// </summary>
    public class ServerSmokeTest
    {
        [Fact]
        public void Starts()
        {
            using var client = new HttpClient();
            // A status request without a token must get 401, which shows the server is up and
            // checks tokens.
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, client.GetAsync(TestServer.Url + "/spwx/status").Result.StatusCode);
        }
    }
}
