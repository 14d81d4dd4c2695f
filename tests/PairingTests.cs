/*
 * Checks the pairing handshake done by the requestPairing method and the checks on signed
 * requests. RequestPairing signs with the given passcode, and a null passcode produces a missing
 * 'sig' error, per the assertions. The tests then inspect the Device record that
 * AppSettings.sharedInstance keeps for each UDID and app ID.
 */
using System;
using ElvaTia;
using Xunit;

namespace ElvaTia.Tests
{
    public class PairingTests
    {
        private static string RequestPairing(string passcode, string udid)
        {
            return Phone.Call(passcode, "method=requestPairing", "deviceUDID=" + udid, "appID=" + Phone.AppID, "deviceName=New phone");
        }

        [Fact]
        public void APhonePairsWithThePasscodeTypedInPreferencesAndNoOther()
        {
            string udid = Guid.NewGuid().ToString("N");
            // An unsigned first request returns result 0 and leaves a pending device with no
            // passcode yet.
            Assert.Contains("<result>0</result>", RequestPairing(null, udid));
            Device device = AppSettings.sharedInstance.getDevice(udid, Phone.AppID);
            Assert.Equal("New phone", device.deviceName);
            Assert.Null(device.devicePasscode);
            Assert.True(device.paringRequested);

            // Sets the passcode as if typed in preferences; a request signed with it completes
            // pairing.
            device.enteredPasscode = "1357";
            // A mismatched signature clears the typed passcode too, so it has to be entered again
            // before the next attempt.
            Assert.Contains("<error id=\"46\">", RequestPairing("0000", udid));
            Assert.Null(device.enteredPasscode);
            Assert.Null(device.devicePasscode);

            device.enteredPasscode = "1357";
            // A match stores the passcode on the device and ends the pending request; repeating
            // the same request keeps result 1.
            Assert.Contains("<result>1</result>", RequestPairing("1357", udid));
            Assert.Equal("1357", device.devicePasscode);
            Assert.False(device.paringRequested);
            Assert.Contains("<result>1</result>", RequestPairing("1357", udid));

            // A paired phone that signs with another passcode asks to be authorized again.
            Assert.Contains("<result>0</result>", RequestPairing("9999", udid));
            Assert.True(device.paringRequested);
        }

        [Fact]
        public void AnUntouchedPendingPhoneLeavesTheListWhenItsPairingWindowCloses()
        {
            string udid = Guid.NewGuid().ToString("N");
            RequestPairing(null, udid);
            Device device = AppSettings.sharedInstance.getDevice(udid, Phone.AppID);

            // Fires the pairing timer directly instead of waiting for it; with no passcode
            // entered, the device is removed.
            AppSettings.sharedInstance.TimerFired(device);

            Assert.Null(AppSettings.sharedInstance.getDevice(udid, Phone.AppID));
        }

        [Fact]
        public void RequestsFromUnpairedOrBadlySignedPhonesAreRefused()
        {
            string udid = Phone.Pair("8642");
            string stranger = Guid.NewGuid().ToString("N");
            string device = "deviceUDID=" + udid, app = "appID=" + Phone.AppID;

            // The error text shows the device key as UDID and app ID joined by a colon.
            Assert.Contains("<error id=\"48\">Device not paired: " + stranger + ":" + Phone.AppID + "</error>",
                Phone.Call("8642", "method=getAccountInfo", "deviceUDID=" + stranger, app));
            Assert.Contains("<error id=\"46\">", Phone.Call("0000", "method=getAccountInfo", device, app));
            Assert.Contains("<error id=\"47\">Missing 'sig' parameter</error>", Phone.Call(null, "method=getAccountInfo", device, app));
            Assert.Contains("<error id=\"47\">Missing 'deviceUDID' parameter</error>", Phone.Call("8642", "method=getAccountInfo", app));
            // Only a known device with a correct signature and both parameters gets the account
            // reply.
            Assert.Contains("<account>", Phone.Call("8642", "method=getAccountInfo", device, app));
        }
    }
}
