using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ElvaTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace ElvaTia.Tests
{
    internal static class TestSetup
    {
        public const string TestHome = "/tmp/elvatia-tests-home";

        /// <summary>
        /// Every run starts from an empty HOME (test.runsettings points HOME at it), then starts
        /// the store, the Outlook sync and the HTTP service as MainForm does.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Assert.Equal(TestHome, Environment.GetEnvironmentVariable("HOME"));
            foreach (string dir in new[] { ".mono", ".local" })
            {
                string path = Path.Combine(TestHome, dir);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            // Under the test host the first provider lookup can fail once HttpUtility has loaded.
            DbProviderFactories.GetFactoryClasses();
            ServicePointManager.Expect100Continue = false;

            TodoDBManager.Instance.init();
            OutlookSyncService.Instance.init();
            DesktopService.Instance.Start();
        }
    }

    /// <summary>A phone talking to the running service.</summary>
    internal static class Phone
    {
        public const string AppID = "com.galrorix.todo";

        public static string Url(string path)
        {
            return "http://127.0.0.1:" + DesktopService.Instance.Port + path;
        }

        /// <summary>
        /// Posts name=value pairs to /Todo, signed as the protocol says when a passcode is given:
        /// the MD5 of the sorted pairs joined by '&amp;' followed by the passcode.
        /// </summary>
        public static string Call(string passcode, params string[] pairs)
        {
            SortedDictionary<string, string> parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string pair in pairs)
            {
                int equals = pair.IndexOf('=');
                parameters[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            if (passcode != null)
            {
                string text = string.Join("&", parameters.Select(p => p.Key + "=" + p.Value)) + passcode;
                byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
                parameters["sig"] = string.Concat(hash.Select(b => b.ToString("x2")));
            }
            string body = string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(Url("/Todo"), body);
            }
        }

        /// <summary>Pairs a new phone as a user would: it asks, the passcode is typed in Preferences, it asks again signed.</summary>
        public static string Pair(string passcode)
        {
            string udid = Guid.NewGuid().ToString("N");
            Assert.Contains("<result>0</result>", Call(null, "method=requestPairing", "deviceUDID=" + udid, "appID=" + AppID,
                "deviceName=Test phone", "appName=Todo", "appVersion=3.2.0", "appRevision=1"));
            AppSettings.sharedInstance.getDevice(udid, AppID).enteredPasscode = passcode;
            Assert.Contains("<result>1</result>", Call(passcode, "method=requestPairing", "deviceUDID=" + udid, "appID=" + AppID));
            return udid;
        }

        /// <summary>A paired phone inside a sync session.</summary>
        public class Session : IDisposable
        {
            public readonly string Udid = Pair("2468");
            public readonly string Id;

            public Session()
            {
                Id = Value(Send("method=startSyncSession"), "sessionid");
                Assert.NotNull(Id);
            }

            public string Send(params string[] pairs)
            {
                return Call("2468", pairs.Concat(new[] { "deviceUDID=" + Udid, "appID=" + AppID, "sessionid=" + Id }).ToArray());
            }

            public void Dispose()
            {
                Send("method=endSyncSession");
            }
        }

        /// <summary>The text of the first element of that name, or null.</summary>
        public static string Value(string xml, string element)
        {
            Match match = Regex.Match(xml, "<" + element + ">(.*?)</" + element + ">");
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
