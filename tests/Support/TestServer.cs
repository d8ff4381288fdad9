using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Support
{
    /// <summary>
    /// The API server stand-in (stubs/Server), started once for the test run on a free loopback port;
    /// <see cref="Url"/> is also put in EVRAFEN_API_URL, where ApiHandler reads its base address.
    /// </summary>
    public static class TestServer
    {
        public const string User = "operator";
        public const string Password = "orbit-2026";

        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        static string Start()
        {
            // Port 0 makes the OS pick a free loopback port; the listener is stopped so the server
            // process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = $"http://127.0.0.1:{port}";

            var process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Server.dll"), "--urls", address },
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // Output is redirected and read with an empty handler, so the child's output is
            // drained and discarded.
            process.OutputDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { if (!process.HasExited) process.Kill(); };

            using var client = new HttpClient();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // Any HTTP response, whatever its status, means the server listens; a refused
                    // connection throws AggregateException and retries after 100 ms, up to 100
                    // tries.
                    client.GetAsync(address + "/").Result.Dispose();
                    Environment.SetEnvironmentVariable("EVRAFEN_API_URL", address);
                    return address;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The API server stand-in did not start at " + address);
        }
    }
}
