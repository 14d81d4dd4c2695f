/*
 * Tests how versions are compared and how the update check reads the latest version from a web
 * address. The second test starts a small local HTTP server whose single handler answers every
 * request with a chosen text. It points SoftwareUpdate's private update URL at that server through
 * reflection, and in finally it puts the old value back and stops the server.
 */
using System.IO;
using System.Reflection;
using ElvaTia;
using HybridDSP.Net.HTTP;
using Xunit;

namespace ElvaTia.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void CompareVersionAnswersOneWhenTheFirstIsOlder()
        {
            // 1 means the first version is older, and parts compare as numbers, so 2 < 10.
            Assert.Equal(1, SoftwareUpgradeUtils.compareVersion("1.2", "1.10"));
            Assert.Equal(1, SoftwareUpgradeUtils.compareVersion("1.9.9.9", "2.0"));
            Assert.Equal(-1, SoftwareUpgradeUtils.compareVersion("2.1.5 beta", "2.1.4.9"));
            // A trailing word is ignored and a missing part counts as zero, so these two are
            // equal.
            Assert.Equal(0, SoftwareUpgradeUtils.compareVersion("2.1.5 beta", "2.1.5.0"));
            Assert.Equal(0, SoftwareUpgradeUtils.compareVersion("x.y", "0.0"));
            Assert.Equal(0, SoftwareUpgradeUtils.compareVersion(null, "9.9"));
        }

        /// <summary>
        /// Serves as its own factory, so every request gets this handler, which writes Text and
        /// keeps the requested URI.
        /// </summary>
        private class VersionFile : IHTTPRequestHandler, IHTTPRequestHandlerFactory
        {
            public string Text;
            public string LastRequest;

            public IHTTPRequestHandler CreateRequestHandler(HTTPServerRequest request)
            {
                return this;
            }

            public void HandleRequest(HTTPServerRequest request, HTTPServerResponse response)
            {
                LastRequest = request.URI;
                response.ContentType = "text/plain";
                using (StreamWriter writer = new StreamWriter(response.Send()))
                {
                    writer.Write(Text);
                }
            }
        }

        [Fact]
        public void TheServedVersionTellsWhetherAnUpdateIsAvailable()
        {
            VersionFile versionFile = new VersionFile();
            // Port 0 lets the server pick a free port, which is read back through server.Port.
            HTTPServer server = new HTTPServer(versionFile, 0);
            server.Start();
            FieldInfo updateUrl = typeof(SoftwareUpdate).GetField("UPDATE_URL", BindingFlags.NonPublic | BindingFlags.Static);
            object realUrl = updateUrl.GetValue(null);
            try
            {
                updateUrl.SetValue(null, "http://127.0.0.1:" + server.Port + "/latest.txt");

                // The trailing newline is not part of the reported LatestVersion.
                versionFile.Text = "1.0.1.5\n";
                Assert.True(SoftwareUpdate.isUpdateAvailableForVersion("1.0.0.0"));
                Assert.Equal("1.0.1.5", SoftwareUpdate.LatestVersion);
                Assert.StartsWith("/latest.txt?appName=ElvaTia&appVersion=", versionFile.LastRequest);

                versionFile.Text = "1.0.0.0";
                Assert.False(SoftwareUpdate.isUpdateAvailableForVersion("1.0.0.0"));
            }
            finally
            {
                updateUrl.SetValue(null, realUrl);
                server.Stop();
            }
        }
    }
}
