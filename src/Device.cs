using System;

namespace ElvaTia
{
    /// <summary>
    /// A phone app that asked to pair. AppSettings keeps the paired ones in elvatia.data with the
    /// BinaryFormatter, so every field here is written to that file.
    /// </summary>
    [Serializable]
    public class Device
    {
        /// <summary>
        /// "udid:appID", the key AppSettings.getDevice looks devices up by.
        /// </summary>
        private string _deviceID;
        private string _deviceName;
        private string _appName;
        private string _appVersion;
        private string _appRevision;
        /// <summary>
        /// The passcode requests are signed with. null means the device is not paired.
        /// </summary>
        private string _devicePasscode;
        /// <summary>
        /// The passcode typed in Preferences, waiting for a pairing request signed with it.
        /// </summary>
        private string _enteredPasscode;
        private bool _paringRequested;
        /// <summary>
        /// UTC time of the last finished sync. DateTime.MinValue means never.
        /// </summary>
        private DateTime _lastSyncStamp;

        public string deviceID
        {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        public string deviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public string appName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        public string appVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        public string appRevision
        {
            get { return _appRevision; }
            set { _appRevision = value; }
        }

        public string devicePasscode
        {
            get { return _devicePasscode; }
            set { _devicePasscode = value; }
        }

        public string enteredPasscode
        {
            get { return _enteredPasscode; }
            set { _enteredPasscode = value; }
        }

        public bool paringRequested
        {
            get { return _paringRequested; }
            set { _paringRequested = value; }
        }

        public DateTime lastSyncStamp
        {
            get { return _lastSyncStamp; }
            set { _lastSyncStamp = value; }
        }

        /// <summary>
        /// True when the device's app version is newer than the one given.
        /// </summary>
        public bool versionNumberIsGreater(string version)
        {
            // compareVersion answers 1 when its first argument is the older one.
            return SoftwareUpgradeUtils.compareVersion(version, appVersion) > 0;
        }
    }
}
