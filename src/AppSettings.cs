/*
 * Holds the application's persisted settings and its list of paired devices in one lazily created
 * shared instance. Scalar settings are read from and written to the current user's registry on
 * every access. Each getter falls back to a default when the key or value is missing or
 * unreadable. Devices are loaded once from a binary file in local application data. addDevice
 * starts a one-shot pairing timer for each device ID, and TimerFired ends that window and drops
 * devices that never got a passcode. Methods that change the device list, the timers or the file
 * do so under _devicesLock, and they raise the Device events while holding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace ElvaTia
{
    /// <summary>This is a delegate that executes each time a device changes.</summary>
    /// <param name="args">The changed device.</param>
    public delegate void DeviceChangedHandler(DeviceChangedArgs args);

    /// <summary>This is a delegate that executes each time a device is added.</summary>
    /// <param name="args">The added device.</param>
    public delegate void DeviceAddedHandler(DeviceChangedArgs args);

    /// <summary>This is a delegate that executes each time a device is removed.</summary>
    /// <param name="args">The removed device.</param>
    public delegate void DeviceRemovedHandler(DeviceChangedArgs args);

    /// <summary>
    /// The constructor is private, so the instance comes only from sharedInstance, whose first
    /// access loads the device file.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Pairing window in milliseconds (20 seconds); addDevice uses it as the due time of a
        /// one-shot timer, after which TimerFired runs.
        /// </summary>
        private const int kDeviceTimeout = 20000;

        /// <summary>The shared instance of the AppSettings.</summary>
        private static AppSettings _instance;
        /// <summary>
        /// Guards only the lazy creation in sharedInstance; device state uses _devicesLock instead.
        /// </summary>
        private static readonly object _lockObj = new object();


        /// <summary>
        /// A value of -1 means the port has not yet been read from the registry; the first get of
        /// listenPort replaces it with the stored value or 0.
        /// </summary>
        private int _listenPort;

        /// <summary>
        /// Null only during construction, which leaves it as the deserialized list or a new empty
        /// list. It also holds devices without a passcode, but only those with one are written to
        /// disk.
        /// </summary>
        private List<Device> _deviceList;

        /// <summary>A dictionary of unpaired devices.</summary>
        private Dictionary<string, System.Threading.Timer> _unpairedDeviceTimers;

        /// <summary>
        /// Guards the device list, the timers and the devices file: pairing timers fire on pool
        /// threads while requests and Preferences change the same devices.
        /// </summary>
        private readonly object _devicesLock = new object();

        /// <summary>The registry key settings are saved under.</summary>
        private RegistryKey appRegistryKey;

        /// <summary>A delegate that fires each time a device changes.</summary>
        public event DeviceChangedHandler DeviceChanged;
        /// <summary>A delegate that fires each time a device is added.</summary>
        public event DeviceAddedHandler DeviceAdded;
        /// <summary>A delegate that fires each time a device is removed.</summary>
        public event DeviceRemovedHandler DeviceRemoved;

        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so
        /// static fields are initialized on first use of the type.
        /// </summary>
        static AppSettings() { }

        private AppSettings()
        {
            _listenPort = -1;

            // The authorized devices are saved to a file to get better cross-platform capabilities. On windows, for some reason, we kept getting errors
            //      when writing to the registry.
            _deviceList = null;

            // Keyed by Device.deviceID; each entry is the one-shot timer for a device whose
            // pairing window is open.
            _unpairedDeviceTimers = new Dictionary<string, System.Threading.Timer>();
            try
            {
                // Same directory and file name as updateAuthorizedDevices builds; the two paths
                // must stay in step for saved devices to load here.
                string pathToDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                pathToDataDir = Path.Combine(pathToDataDir, "Galrorix Todo");
                if (!Directory.Exists(pathToDataDir))
                {
                    Directory.CreateDirectory(pathToDataDir);
                }
                string authorizedDevicesFilePath = Path.Combine(pathToDataDir, "elvatia.data");
                
                // FileMode.Open throws FileNotFoundException when nothing has been saved yet,
                // which is logged as informational rather than as an error; the directory itself
                // was just created if absent.
                using (Stream stream = File.Open(authorizedDevicesFilePath, FileMode.Open))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    // The cast assumes the file holds a List<Device> as written by
                    // updateAuthorizedDevices; other content throws and falls to the general
                    // catch.
                    _deviceList = (List<Device>)bFormatter.Deserialize(stream);
                }
            }
            catch (FileNotFoundException)
            {
                Logger.Instance.RecordMessage("No authorized devices found", Log.MessageType.Informational);
            }
            catch (Exception ex)
            {
                Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
            }
            // Also reached after either catch, so a missing or unreadable file gives an empty list
            // rather than null.
            if (_deviceList == null)
                _deviceList = new List<Device>();

            appRegistryKey = Registry.CurrentUser.CreateSubKey("Galrorix Todo");
        }

        public static AppSettings sharedInstance
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // callers share one instance and the device file is read once.
                lock (_lockObj)
                {
                    if (_instance == null)
                        _instance = new AppSettings();

                    return _instance;
                }
            }
        }

        public int listenPort
        {
            get
            {
                // Setting 0 before the read means a missing key or a failed read caches 0, and the
                // registry is not queried again unless the setter runs.
                if (_listenPort == -1)
                {
                    _listenPort = 0;
                    try
                    {
                        RegistryKey rKey = Registry.CurrentUser;
                        rKey = rKey.OpenSubKey("Software\\Galrorix\\ElvaTia");
                        if (rKey != null)
                        {
                            // Unboxes the stored DWORD; a missing value or a non-int value throws
                            // and is swallowed below, leaving 0.
                            _listenPort = (int)rKey.GetValue("Port");
                            rKey.Close();
                        }
                    }
                    catch (Exception) { }
                }

                return _listenPort;
            }

            set
            {
                // The cached value changes even if the registry write that follows fails.
                _listenPort = value;
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.CreateSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        rKey.SetValue("Port", _listenPort);
                        rKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.RecordMessage("Unable to save setting showSettingsAtLaunch", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Failure);
                }
            }
        }

        /// <summary>
        /// Returns the live list that the class changes under _devicesLock, not a copy.
        /// </summary>
        public List<Device> devices
        {
            get { return _deviceList; }
        }

        public bool showSettingsAtLaunch
        {
            get
            {
                // Defaults to true, and only a stored string of exactly "0" turns it off. A
                // missing value makes boolString null, Equals then throws, and the catch keeps
                // true.
                bool result = true;
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.OpenSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        string boolString = (string)rKey.GetValue("ShowSettingsAtLaunch");
                        rKey.Close();
                        if (boolString.Equals("0"))
                            result = false;
                    }
                }
                catch (Exception) { }
                return result;
            }

            set
            {
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.CreateSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        // Stored as the strings "0" and "1" so that the getter can compare against
                        // "0".
                        if (!value)
                            rKey.SetValue("ShowSettingsAtLaunch", "0");
                        else
                            rKey.SetValue("ShowSettingsAtLaunch", "1");
                        rKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.RecordMessage("Error saving setting showSettingsAtLaunch", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
        }

        public bool launchAtLogin
        {
            get
            {
                bool result = false;
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                    if (rKey != null)
                    {
                        // The "0" default makes a missing value read as off; any other value, such
                        // as the path the setter writes, reads as on.
                        string boolString = (string)rKey.GetValue("ElvaTia", "0");
                        rKey.Close();
                        if (!boolString.Equals("0"))
                            result = true;
                    }
                }
                catch (Exception) { }
                return result;
            }

            set
            {
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                    if (rKey != null)
                    {
                        // Turning it on writes the path of the running assembly under the Run key.
                        // Turning it off removes the value, and removing a value that does not
                        // exist throws and is logged below.
                        if (value)
                            rKey.SetValue("ElvaTia", System.Reflection.Assembly.GetExecutingAssembly().Location);
                        else
                            rKey.DeleteValue("ElvaTia");
                        rKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.RecordMessage("Error saving setting LaunchAtLogin", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
        }

        public bool autoCheckForUpdates
        {
            get
            {
                // Same pattern as showSettingsAtLaunch: true unless the stored string is exactly
                // "0".
                bool result = true;
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.OpenSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        string boolString = (string)rKey.GetValue("AutoCheckForUpdates");
                        rKey.Close();
                        if (boolString.Equals("0"))
                            result = false;
                    }
                }
                catch (Exception) { }
                return result;
            }

            set
            {
                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.CreateSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        if (!value)
                            rKey.SetValue("AutoCheckForUpdates", "0");
                        else
                            rKey.SetValue("AutoCheckForUpdates", "1");
                        rKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.RecordMessage("Error saving setting AutoCheckForUpdates", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
        }

        public string installCode
        {
            get
            {
                string result = null;

                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.OpenSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        result = (string)rKey.GetValue("InstallCode");
                        rKey.Close();
                    }
                    // Generated only once. The first read that finds no stored value creates a
                    // GUID in format "N" (32 hex digits, no hyphens) and saves it, so later reads
                    // return the same code.
                    if (result == null)
                    {
                        RegistryKey rKey2 = Registry.CurrentUser;
                        rKey2 = rKey2.CreateSubKey("Software\\Galrorix\\ElvaTia");
                        if (rKey2 != null)
                        {
                            result = Guid.NewGuid().ToString("N");
                            rKey2.SetValue("InstallCode", result);
                            rKey2.Close();
                        }
                    }

                }
                catch (Exception)
                {
                    // A registry failure returns the literal "none" rather than null.
                    result = "none";
                }

                return result;
            }
        }

        public string Identifier
        {
            get
            {
                string result = null;

                try
                {
                    RegistryKey rKey = Registry.CurrentUser;
                    rKey = rKey.OpenSubKey("Software\\Galrorix\\ElvaTia");
                    if (rKey != null)
                    {
                        result = (string)rKey.GetValue("MDNSIdentifier");
                        rKey.Close();
                    }
                    // Same create-once GUID pattern as installCode under its own value name. A
                    // failure here returns null instead of a placeholder, so callers must handle
                    // null.
                    if (result == null)
                    {
                        RegistryKey rKey2 = Registry.CurrentUser;
                        rKey2 = rKey2.CreateSubKey("Software\\Galrorix\\ElvaTia");
                        if (rKey2 != null)
                        {
                            result = Guid.NewGuid().ToString("N");
                            rKey2.SetValue("MDNSIdentifier", result);
                            rKey2.Close();
                        }
                    }

                }
                catch (Exception)
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Looks up by the composite ID "deviceUDID:appID"; for example, "abc" and "com.app" give
        /// "abc:com.app". It compares this against deviceID with culture-sensitive String.CompareTo
        /// and returns the first match or null.
        /// </summary>
        public Device getDevice(string deviceUDID, string appID)
        {
            lock (_devicesLock)
            {
                string stringToLookup = String.Format("{0}:{1}", deviceUDID, appID);
                for (int i = 0; i < _deviceList.Count; i++)
                {
                    Device aDevice = _deviceList[i];
                    // A match with no devicePasscode is passed to addDevice, which reopens its
                    // pairing window. The nested lock in addDevice does not block, because a C#
                    // lock is reentrant on the same thread.
                    if (aDevice.deviceID != null && stringToLookup.CompareTo(aDevice.deviceID) == 0)
                    {
                        // we must be updating for an older version.
                        if (aDevice.devicePasscode == null)
                        {
                            // old data will last forever, so we'll add it
                            addDevice(aDevice);
                        }

                        return aDevice;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Opens or reopens the pairing window: sets paringRequested and replaces any timer for the
        /// same deviceID. It then either reports the existing list entry as changed or appends the
        /// device and reports it as added, and it saves in both cases. deviceID must be non-null
        /// because it is the dictionary key.
        /// </summary>
        public void addDevice(Device aDevice)
        {
            lock (_devicesLock)
            {
                aDevice.paringRequested = true;
                // make sure there's a timer for this device
                if (_unpairedDeviceTimers.ContainsKey(aDevice.deviceID))
                {
                    // Disposing the old timer before adding a new one keeps at most one timer per
                    // deviceID, so a repeated request restarts the 20-second window.
                    System.Threading.Timer t = _unpairedDeviceTimers[aDevice.deviceID];
                    _unpairedDeviceTimers.Remove(aDevice.deviceID);
                    t.Dispose();
                }

                System.Threading.TimerCallback callback = new System.Threading.TimerCallback(TimerFired);
                // The device object becomes the timer state handed to TimerFired, and a period of
                // -1 makes the timer fire once.
                System.Threading.Timer newTimer = new System.Threading.Timer(callback, aDevice, kDeviceTimeout, -1);
                _unpairedDeviceTimers[aDevice.deviceID] = newTimer;

                string stringToLookup = aDevice.deviceID;

                for (int i = 0; i < _deviceList.Count; i++)
                {
                    Device oldDevice = _deviceList[i];
                    // When an entry with this deviceID already exists, the list keeps that entry
                    // rather than the passed object, and the event reports the existing entry.
                    if (oldDevice.deviceID != null && stringToLookup.CompareTo(oldDevice.deviceID) == 0)
                    {
                        if (DeviceChanged != null)
                            DeviceChanged(new DeviceChangedArgs(oldDevice));
                        // Saving here persists an existing entry's passcode if it has one; entries
                        // without a passcode are skipped by updateAuthorizedDevices.
                        updateAuthorizedDevices();
                        return;
                    }
                }

                _deviceList.Add(aDevice);

                // Events fire on the calling thread while _devicesLock is held, so a handler that
                // waits on another thread needing the lock cannot proceed until this method
                // returns.
                if (DeviceAdded != null)
                    DeviceAdded(new DeviceChangedArgs(aDevice));

                updateAuthorizedDevices();
            }
        }

        /// <summary>
        /// Removes the first entry whose deviceID matches by ordinal Equals, raises DeviceRemoved
        /// and rewrites the file. With no match, nothing is raised or saved.
        /// </summary>
        public void removeDevice(Device aDevice)
        {
            lock (_devicesLock)
            {
                string stringToLookup = aDevice.deviceID;

                for (int i = 0; i < _deviceList.Count; i++)
                {
                    Device oldDevice = _deviceList[i];
                    if (oldDevice.deviceID != null && stringToLookup.Equals(oldDevice.deviceID))
                    {
                        _deviceList.RemoveAt(i);
                        if (DeviceRemoved != null)
                            DeviceRemoved(new DeviceChangedArgs(oldDevice));
                        updateAuthorizedDevices();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Raises DeviceChanged without taking _devicesLock or touching the list or the file; a
        /// null device is ignored.
        /// </summary>
        public void notifyDeviceChanged(Device aDevice)
        {
            if (aDevice != null && DeviceChanged != null)
                DeviceChanged(new DeviceChangedArgs(aDevice));
        }

        /// <summary>
        /// Rewrites the whole file from the current list, keeping only devices that have a
        /// devicePasscode. For example, three listed devices of which one has no passcode are saved
        /// as two. FileMode.Create truncates any existing file, and a failure is logged rather than
        /// thrown.
        /// </summary>
        public void updateAuthorizedDevices()
        {
            lock (_devicesLock)
            {
                List<Device> devicesToSave = new List<Device>();
                foreach (Device aDevice in _deviceList)
                {
                    if (aDevice.devicePasscode != null)
                        devicesToSave.Add(aDevice);
                }

                // The authorized devices are saved to a file to get better cross-platform capabilities. On windows, for some reason, we kept getting errors
                //      when writing to the registry.
                try
                {
                    string pathToDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    pathToDataDir = Path.Combine(pathToDataDir, "Galrorix Todo");
                    if (!Directory.Exists(pathToDataDir))
                    {
                        Directory.CreateDirectory(pathToDataDir);
                    }
                    string authorizedDevicesFilePath = Path.Combine(pathToDataDir, "elvatia.data");
                    using (Stream stream = File.Open(authorizedDevicesFilePath, FileMode.Create))
                    {
                        BinaryFormatter bFormatter = new BinaryFormatter();
                        bFormatter.Serialize(stream, devicesToSave);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.RecordMessage("Error saving devices", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a pairing window expires. It clears paringRequested
        /// and disposes and forgets the timer. It then removes the device if neither devicePasscode
        /// nor enteredPasscode was set and reports the device as changed.
        /// </summary>
        public void TimerFired(Object stateInfo)
        {
            lock (_devicesLock)
            {
                Device aDevice = (Device)stateInfo;
                aDevice.paringRequested = false;

                if (_unpairedDeviceTimers.ContainsKey(aDevice.deviceID))
                {
                    System.Threading.Timer t = _unpairedDeviceTimers[aDevice.deviceID];
                    _unpairedDeviceTimers.Remove(aDevice.deviceID);
                    t.Dispose();
                }

                // double-check we didn't pair before the timer was killed.
                if (aDevice.devicePasscode == null && aDevice.enteredPasscode == null)
                    removeDevice(aDevice);

                // Raised even after a removal, so handlers see both DeviceRemoved and
                // DeviceChanged for a device that expired without a passcode.
                if (DeviceChanged != null)
                    DeviceChanged(new DeviceChangedArgs(aDevice));
            }
        }
    }
}
