/*
 * Exercises the program's HTTP service with real requests on the local machine. Get and StatusOf
 * wrap WebClient so a test reads either the body of a successful reply or the status code of a
 * failed one. The second test restarts the shared DesktopService.Instance on chosen ports and must
 * leave it running on an automatic port for later tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ElvaTia;
using Xunit;

namespace ElvaTia.Tests
{
    public class HttpServiceTests
    {
        /// <summary>
        /// Only the exact string "GET" downloads; any other verb goes through UploadString with an
        /// empty body. WebClient throws WebException on an error status, which StatusOf relies on.
        /// </summary>
        private static string Get(string url, string method = "GET")
        {
            using (WebClient client = new WebClient())
            {
                return method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, "");
            }
        }

        private static HttpStatusCode StatusOf(string url, string method)
        {
            // The test fails here if the request succeeds; otherwise the exception's response
            // carries the HTTP status.
            WebException error = Assert.Throws<WebException>(() => Get(url, method));
            return ((HttpWebResponse)error.Response).StatusCode;
        }

        [Fact]
        public void ServesTheRootPageAndTheVersionOverGetAndPost()
        {
            Assert.Contains("<title>Galrorix Desktop Sync</title>", Get(Phone.Url("/")));
            Assert.Contains("<elvatiaprotocolversion>2.2.0</elvatiaprotocolversion>", Get(Phone.Url("/Todo?method=getVersionInfo")));
            Assert.Contains("<elvatiaprotocolversion>2.2.0</elvatiaprotocolversion>", Phone.Call(null, "method=getVersionInfo"));
            // A query without a method parameter is not answered with an error status, since Get
            // would throw; the error comes back inside the XML body.
            Assert.Contains("<error id=\"47\">Missing 'method' parameter</error>", Get(Phone.Url("/Todo?x=1")));
            Assert.Equal(HttpStatusCode.NotFound, StatusOf(Phone.Url("/Todo"), "PUT"));
            Assert.Equal(HttpStatusCode.NotFound, StatusOf(Phone.Url("/Todo"), "GET"));
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // service can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void AFixedPortIsServedAndKeptAcrossARestartAndAPortInUseIsReported()
        {
            // Holds a port open on all interfaces, so a later Start on that same port must fail.
            TcpListener busy = new TcpListener(IPAddress.Any, 0);
            busy.Start();
            try
            {
                int port = FreePort();
                DesktopService.Instance.Stop();
                DesktopService.Instance.Port = port;
                DesktopService.Instance.Start();
                Assert.True(DesktopService.Instance.StaticPort);
                Assert.Contains("Galrorix Desktop Sync", Get("http://127.0.0.1:" + port + "/"));
                // A fresh AppSettings built through its non-public constructor must already hold
                // the fixed port, so the port was saved when it was set.
                AppSettings restarted = (AppSettings)Activator.CreateInstance(typeof(AppSettings), true);
                Assert.Equal(port, restarted.listenPort);

                DesktopService.Instance.Stop();
                DesktopService.Instance.Port = ((IPEndPoint)busy.LocalEndpoint).Port;
                SocketException error = Assert.Throws<SocketException>(() => DesktopService.Instance.Start());
                Assert.Equal(SocketError.AddressAlreadyInUse, error.SocketErrorCode);
            }
            finally
            {
                busy.Stop();
                DesktopService.Instance.Stop();
                // Port 0 restores automatic choice: afterwards StaticPort is false and Port
                // reports the port actually bound, not 0.
                DesktopService.Instance.Port = 0;
                DesktopService.Instance.Start();
            }
            Assert.False(DesktopService.Instance.StaticPort);
            Assert.NotEqual(0, DesktopService.Instance.Port);
        }
    }
}
