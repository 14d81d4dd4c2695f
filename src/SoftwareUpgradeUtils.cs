/*
 * Helpers for an update check: parse dotted version strings into four integers, compare two
 * versions, download a text resource as one string, and test whether this machine has any
 * non-loopback address. All members are static and keep no state, and they report most failures
 * through values such as 0, false or null rather than exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;

namespace ElvaTia
{
    class SoftwareUpgradeUtils
    {
        /// <summary>
        /// Keeps only the text before the first space, splits it on '.', and parses up to four
        /// parts; missing or non-numeric parts become 0, and parts past the fourth are ignored. For
        /// example, "2.10.3 beta" gives 2, 10, 3, 0, "1.x" gives 1, 0, 0, 0, and null gives all
        /// zeros.
        /// </summary>
        public static void versionFromString(string versionString, out int major, out int minor, out int revision, out int internalNumber)
        {
            major = 0;
            minor = 0;
            revision = 0;
            internalNumber = 0;

            string versionNumberString = versionString;
            if (versionString == null)
                return;

            string[] versionComponents = versionString.Split(' ');
            if (versionComponents.Length > 0)
                versionNumberString = versionComponents[0];

            string[] vComponents = versionNumberString.Split('.');
            if (vComponents.Length > 0)
            {
                try { major = Int32.Parse(vComponents[0]); }
                catch (Exception) { major = 0; }
            }
            if (vComponents.Length > 1)
            {
                try { minor = Int32.Parse(vComponents[1]); }
                catch (Exception) { minor = 0; }
            }
            if (vComponents.Length > 2)
            {
                try { revision = Int32.Parse(vComponents[2]); }
                catch (Exception) { revision = 0; }
            }
            if (vComponents.Length > 3)
            {
                try { internalNumber = Int32.Parse(vComponents[3]); }
                catch (Exception) { internalNumber = 0; }
            }
        }

        /// <summary>
        /// Returns 1 when versionA is older than versionB, -1 when it is newer, and 0 when they are
        /// equal or either is null, comparing parts from major down. For example, "1.2" against
        /// "1.10" returns 1 because minor 2 is less than 10 numerically.
        /// </summary>
        public static int compareVersion(string versionA, string versionB)
        {
            if (versionA == null || versionB == null)
                return 0;

            int vAMajor;
            int vAMinor;
            int vARevision;
            int vAInternalNumber;
            versionFromString(versionA, out vAMajor, out vAMinor, out vARevision, out vAInternalNumber);
            int vBMajor;
            int vBMinor;
            int vBRevision;
            int vBInternalNumber;
            versionFromString(versionB, out vBMajor, out vBMinor, out vBRevision, out vBInternalNumber);

            // A < B
            if (vAMajor < vBMajor)
                return 1;
            else if (vAMajor == vBMajor)
            {
                if (vAMinor < vBMinor)
                    return 1;
                else if (vAMinor == vBMinor)
                {
                    if (vARevision < vBRevision)
                        return 1;
                    else if (vARevision == vBRevision)
                    {
                        if (vAInternalNumber < vBInternalNumber)
                            return 1;
                        else if (vAInternalNumber == vBInternalNumber)
                            return 0;
                    }
                }
            }
            // Reached when the first part that differs is greater in versionA than in versionB.
            return -1;
        }

        /// <summary>
        /// Lines are appended without their line breaks, so the two lines "a" and "b" come back as
        /// "ab". A WebException from opening the URL is logged and gives null, while errors during
        /// reading are not caught here.
        /// </summary>
        public static string stringFromURLString(string urlString)
        {
            WebClient wc = new WebClient();
            Stream st;
            try
            {
                st = wc.OpenRead(urlString);
            }
            catch (WebException e)
            {
                Logger.Instance.RecordMessage(String.Format("Error checking for update: {0}", e.Message), Log.MessageType.Error);
                return null;
            }
            StreamReader sr = new StreamReader(st);
            StringBuilder sb = new StringBuilder();
            String strLine;
            do
            {
                strLine = sr.ReadLine();
                if (strLine != null)
                {
                    sb.Append(strLine);
                }
            } while (strLine != null);
            st.Close();

            return sb.ToString();
        }

        public static bool hasValidNetworkConnection()
        {
            bool result = false;
            try
            {
                string host = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry ip = System.Net.Dns.GetHostEntry(host);
                bool isLocalAddressOnly = true;
                for (int i = 0; i < ip.AddressList.Length; i++)
                {
                    string anAddress = ip.AddressList[i].ToString();
                    // Both sides go through IPAddress.ToString, so the loopback forms are compared
                    // in the same text format as the listed addresses.
                    if (anAddress != System.Net.IPAddress.Parse("127.0.0.1").ToString() &&
                        anAddress != System.Net.IPAddress.Parse("::1").ToString())
                    {
                        isLocalAddressOnly = false;
                        break;
                    }

                }
                if (!isLocalAddressOnly)
                    result = true;
            }
            catch { }
            return result;
        }
    }
}
