/*
 * Shows and closes a Preferences window, then has a pending phone's pairing window close; the
 * device must still leave the list with the form gone.
 */
using System;
using System.Windows.Forms;
using ElvaTia;
using Xunit;

namespace ElvaTia.Tests
{
    public class PreferencesTests
    {
        [Fact]
        public void AClosedPreferencesWindowNoLongerHearsOfDevices()
        {
            Preferences preferences = new Preferences();
            preferences.Show();
            // DoEvents pumps pending messages so Show and Close are fully handled before the next
            // step.
            Application.DoEvents();
            preferences.Close();
            Application.DoEvents();

            string udid = Guid.NewGuid().ToString("N");
            Assert.Contains("<result>0</result>", Phone.Call(null, "method=requestPairing", "deviceUDID=" + udid, "appID=" + Phone.AppID));
            AppSettings.sharedInstance.TimerFired(AppSettings.sharedInstance.getDevice(udid, Phone.AppID));
            Assert.Null(AppSettings.sharedInstance.getDevice(udid, Phone.AppID));
        }
    }
}
