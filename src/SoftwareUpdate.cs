/*
 * Checks a remote text file for the newest released version and, on a background thread, tells the
 * user through a tray tip when it differs from the running build. getLatestVersion builds a query
 * URL with the app, OS and Outlook versions and the install code, fetches the reply through
 * SoftwareUpgradeUtils and caches it in _latestVersion. startUpdateProcess starts the weekly loop
 * in Run only when autoCheckForUpdates is set; stopUpdateProcess clears the loop flag and aborts
 * the thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Web;

namespace ElvaTia
{
    class SoftwareUpdate
    {
        /// <summary>
        /// 604,800,000 milliseconds, which still fits in an int, as Thread.Sleep needs.
        /// </summary>
        private static int UPDATE_CHECK_FREQUENCY = 7*24*60*60*1000;  //weekly - milliseconds

        private static string UPDATE_URL = "http://downloads.updates.example/sync/sync-latest-version-windows.txt";
        public static string DOWNLOAD_URL = "http://www.updates.example/todo#sync";
        private static string _latestVersion;

        private static Thread _updateThread;
        private static Boolean _runUpdateChecker;

        public static string LatestVersion
        {
            get
            {
                // The property fetches only while nothing is cached; getLatestVersion itself
                // always fetches again and overwrites the cache.
                if (_latestVersion == null)
                {
                    getLatestVersion();
                }

                return _latestVersion;
            }
        }

        public static string getLatestVersion()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(UPDATE_URL);

            string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string osVersion = Environment.OSVersion.ToString();

            sb.AppendFormat("?appName={0}", HttpUtility.HtmlEncode("ElvaTia"));
            sb.AppendFormat("&appVersion={0}", HttpUtility.HtmlEncode(appVersion));
            sb.AppendFormat("&os={0}", HttpUtility.HtmlEncode("win"));
            sb.AppendFormat("&osVersion={0}", HttpUtility.HtmlEncode(osVersion));
            sb.AppendFormat("&outlookVersion={0}", HttpUtility.HtmlEncode(OutlookSyncService.Instance.OutlookProductCode));
            sb.AppendFormat("&code={0}", HttpUtility.HtmlEncode(AppSettings.sharedInstance.installCode));

            // The fetched text becomes the cached version, so LatestVersion returns it without
            // another request.
            _latestVersion = SoftwareUpgradeUtils.stringFromURLString(sb.ToString());
            return _latestVersion;
        }

        public static Boolean isUpdateAvailableForVersion(string currentVersion)
        {
            // Each call fetches again; the sign convention of the comparison is defined by
            // SoftwareUpgradeUtils.compareVersion.
            if (SoftwareUpgradeUtils.compareVersion(currentVersion, getLatestVersion()) > 0)
            {
                return true;
            }

            return false;
        }

        public static void startUpdateProcess()
        {
            // Returns early while a checker thread is alive, so repeated calls never start a
            // second loop.
            if (_updateThread != null && _updateThread.IsAlive)
            {
                return;
            }

            if (AppSettings.sharedInstance.autoCheckForUpdates)
            { 
                _runUpdateChecker = true;
                _updateThread = new Thread(new ThreadStart(Run));
                // A background thread does not keep the process running after the foreground
                // threads exit.
                _updateThread.IsBackground = true;
                _updateThread.Start();
            }
        }

        public static void stopUpdateProcess()
        {
            _runUpdateChecker = false;

            if (_updateThread != null && _updateThread.IsAlive)
            {
                // Abort ends the thread without waiting out the week-long sleep; clearing the flag
                // alone would only stop the loop after it wakes.
                _updateThread.Abort();
            }

            _updateThread = null;
        }

        private static void Run()
        {
            // The check runs before the sleep, so the first check happens as soon as the thread
            // starts.
            while (_runUpdateChecker)
            {
                string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                if (isUpdateAvailableForVersion(appVersion))
                {
                    string copyVersion = LatestVersion.Substring(0, LatestVersion.LastIndexOf("."));
                    string buildNumber = LatestVersion.Substring(LatestVersion.LastIndexOf(".") + 1);

                    MainForm.Instance.showTip("ElvaTia Update Available", String.Format("ElvaTia for Windows {0} build {1} is available.", copyVersion, buildNumber));
                }

                Thread.Sleep(UPDATE_CHECK_FREQUENCY);
            }
        }
    }
}
