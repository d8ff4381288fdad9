/*
 * Calls the program's API component against the test server and checks the results. The Login
 * subclass exposes ApiHandler's login and lets a test clear the stored access token. Since Forget
 * sets AccessToken through the class, the token is shared state that one test's login leaves for
 * the next. Each test gets a cleared scene with a fresh ApiSatellite, and Run drives one coroutine
 * on it to completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.Support;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests.Program
{
    /// <summary>The program's API calls against the server stand-in (started by <see cref="TestServer"/>, found through EVRAFEN_API_URL).</summary>
    [Collection("Player")]
    public class ApiTests
    {
        /// <summary>Opens ApiHandler's own login to the tests, and lets them drop the access token.</summary>
        class Login : ApiHandler
        {
            public IEnumerator As(string user, string password) => ApiLoginHandler(user, password);

            /// <summary>
            /// Clearing the token lets a test start logged out whatever ran before it.
            /// </summary>
            public static void Forget() => AccessToken = null;
        }

        readonly ApiSatellite api;

        public ApiTests()
        {
            Scene.Clear();
            api = new GameObject("Api", typeof(ApiSatellite)).GetComponent<ApiSatellite>();
        }

        /// <summary>Runs the call as a coroutine of the API component until it ends.</summary>
        void Run(IEnumerator call)
        {
            bool done = false;
            // Then sets done only after the wrapped call finishes, because Unity runs a yielded
            // IEnumerator as a nested coroutine. RunUntil then steps frames until that happens.
            api.StartCoroutine(Then(call, () => done = true));
            Scene.RunUntil(() => done);
        }

        static IEnumerator Then(IEnumerator call, Action after)
        {
            yield return call;
            after();
        }

        [Fact]
        public void TleIsFetchedWithATokenOnly()
        {
            Login.Forget();
            UnityWebRequest failed = null, got = null;
            // With no token, the server answers 401. Only the failure callback is called, so got
            // stays null.
            Run(api.FetchTle(25544, www => got = www, www => failed = www));
            Assert.Null(got);
            Assert.Equal(401, failed.responseCode);

            var login = api.gameObject.AddComponent<Login>();
            Run(login.As(TestServer.User, TestServer.Password));
            // After logging in, the same request succeeds; only a success callback is given here.
            Run(api.FetchTle(25544, www => got = www));
            var tle = JsonConvert.DeserializeObject<SatTleResult>(got.downloadHandler.text);
            Assert.StartsWith("1 25544U", tle.tle_line_1);
            Assert.StartsWith("2 25544 ", tle.tle_line_2);
        }

        [Fact]
        public void MassTleFetchWalksAllPages()
        {
            var login = api.gameObject.AddComponent<Login>();
            Run(login.As(TestServer.User, TestServer.Password));
            List<SatTleResult> tles = null;
            var progress = new List<float>();
            Run(api.MassFetchTle("201701230001", ApiSatellite.TleType.All, found => tles = found, pageSize: 5, onProgress: progress.Add));
            int catalogue = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "catalogue.json"))).Count;
            // Distinct IDs must cover the whole catalogue, so every page was fetched and none was
            // lost.
            Assert.Equal(catalogue, tles.Select(t => t.norad_cat_id).Distinct().Count());
            // One progress report comes per page of 5, which is the catalogue count rounded up;
            // for example, 12 entries give (12 + 4) / 5 = 3 reports, the last at 1.
            Assert.Equal((catalogue + 4) / 5, progress.Count);
            Assert.Equal(1f, progress.Last());
        }
    }
}
