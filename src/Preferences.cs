/*
 * Preferences window that switches between four panels from a toolbar and keeps its controls in
 * step with the shared AppSettings and DesktopService. The constructor fills the device list and
 * subscribes to AppSettings device events, and FormClosed removes those subscriptions. Device rows
 * are matched by deviceID for updates and removals, while the selected row index is mapped by
 * position into AppSettings.sharedInstance.devices, so the list must keep that order. Load copies
 * current settings into the controls with initializingControls set, so change handlers do not
 * restart the service or write settings for those programmatic changes. Network handlers stop and
 * restart DesktopService on the chosen port and report failures in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Diagnostics;
using System.Resources;
using System.Data.SQLite;

namespace ElvaTia
{
	public partial class Preferences : Form
	{
		/// <summary>
		/// True only while Preferences_Load fills the controls. Handlers that check it skip their
		/// side effects, such as restarting the service or writing settings, for changes Load
		/// makes.
		/// </summary>
		private bool initializingControls;

		public Preferences()
		{
			InitializeComponent();

			// The list is filled before subscribing, so a device event raised during construction
			// can't reach a list that isn't built yet.
			reloadListViewItems();
			AppSettings.sharedInstance.DeviceChanged += new DeviceChangedHandler(deviceChanged);
			AppSettings.sharedInstance.DeviceAdded += new DeviceAddedHandler(deviceAdded);
			AppSettings.sharedInstance.DeviceRemoved += new DeviceRemovedHandler(deviceRemoved);
		}

        /// <summary>
        /// Looks up the localized button labels and prompts by key from the ElvaTiaStrings
        /// resources in this assembly.
        /// </summary>
        ResourceManager _rm = new ResourceManager("ElvaTia.Resources.ElvaTiaStrings", Assembly.GetExecutingAssembly());

		private void Preferences_Load(object sender, EventArgs e)
		{
			generalPanel.Show();
			devicesPanel.Hide();
			advancedPanel.Hide();
			aboutPanel.Hide();
			generalButton.BackColor = SystemColors.Window;
            advancedButton.BackColor = SystemColors.Control;
			devicesButton.BackColor = SystemColors.Control;
			aboutButton.BackColor = SystemColors.Control;

			// Setting SelectedIndex and networkPort.Text below raises their change events; with
			// the flag set, the combo box handler does not restart the service and TextChanged
			// leaves the update button disabled.
			initializingControls = true;
			if(DesktopService.Instance.StaticPort)
			{
				networkComboBox.SelectedIndex = 1;
				networkPort.Enabled = true;
			}
			else{
				networkComboBox.SelectedIndex = 0;
				networkPort.Enabled = false;
			}
			// In dynamic mode this shows whatever port the running service reports.
			networkPort.Text = string.Format("{0}", DesktopService.Instance.Port);
			networkUpdateButton.Enabled = false;

            // showWindowCheckbox's handler has no initializingControls check, so this assignment
            // writes the value it just read back to AppSettings.
            showWindowCheckbox.Checked = AppSettings.sharedInstance.showSettingsAtLaunch;

			String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			versionLabel.Text = version.Substring(0, version.LastIndexOf("."));
			buildLabel.Text = version.Substring(version.LastIndexOf(".") + 1);

			autoLaunchCheckbox.Checked = AppSettings.sharedInstance.launchAtLogin;

			updatesCheckbox.Checked = AppSettings.sharedInstance.autoCheckForUpdates;
			initializingControls = false;
		}

		/// <summary>
		/// Starts a full sync through OutlookSyncService; button1 sits on the advanced panel.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			OutlookSyncService.Instance.performFullSync();
		}

	#region Button Handlers
		/// <summary>
		/// Each toolbar handler hides the other three panels, shows its own, and marks its own
		/// button with the Window color and the rest with Control. Load sets up the same state as
		/// the General tab.
		/// </summary>
		private void generalButton_Click(object sender, EventArgs e)
		{
			devicesPanel.Hide();
			advancedPanel.Hide();
			aboutPanel.Hide();
			generalPanel.Show();
			generalButton.BackColor = SystemColors.Window;
            advancedButton.BackColor = SystemColors.Control;
			devicesButton.BackColor = SystemColors.Control;
			aboutButton.BackColor = SystemColors.Control;
		}

		private void devicesButton_Click(object sender, EventArgs e)
		{
			generalPanel.Hide();
			advancedPanel.Hide();
			aboutPanel.Hide();
			devicesPanel.Show();

			generalButton.BackColor = SystemColors.Control;
            advancedButton.BackColor = SystemColors.Control;
			devicesButton.BackColor = SystemColors.Window;
			aboutButton.BackColor = SystemColors.Control;
		}

		private void advancedButton_Click(object sender, EventArgs e)
		{
			generalPanel.Hide();
			devicesPanel.Hide();
			aboutPanel.Hide();
			advancedPanel.Show();
			generalButton.BackColor = SystemColors.Control;
            advancedButton.BackColor = SystemColors.Window;
			devicesButton.BackColor = SystemColors.Control;
			aboutButton.BackColor = SystemColors.Control;
		}

		private void aboutButton_Click(object sender, EventArgs e)
		{
			generalPanel.Hide();
			devicesPanel.Hide();
			advancedPanel.Hide();
			aboutPanel.Show();
			generalButton.BackColor = SystemColors.Control;
            advancedButton.BackColor = SystemColors.Control;
			devicesButton.BackColor = SystemColors.Control;
			aboutButton.BackColor = SystemColors.Window;
		}
	#endregion


		/// <summary>
		/// Builds the rows in the order of AppSettings.sharedInstance.devices, which is what lets a
		/// selected index be used directly as an index into that list.
		/// </summary>
		private void reloadListViewItems()
		{
			deviceListView.Items.Clear();
			List<Device> deviceList = AppSettings.sharedInstance.devices;

			for(int i = 0; i < deviceList.Count; i++) {
				Device aDevice = deviceList[i];
				DeviceListViewItem listViewItem = new DeviceListViewItem(aDevice);
				deviceListView.Items.Add(listViewItem);
			}
		}

		/** Delegate methods for AppSetting Current Device changes */
		private void deviceChanged(DeviceChangedArgs args)
		{
			// Device events may be raised off the UI thread, inside AppSettings' device lock;
			// BeginInvoke runs the list update on the UI thread without waiting, so a Remove on the
			// UI thread never waits for that lock while the lock waits for the UI thread.
			if(deviceListView.InvokeRequired) {
				deviceListView.BeginInvoke((MethodInvoker)delegate { updateDeviceInList(args.device); });
			} else {
				updateDeviceInList(args.device);
			}
		}

		/// <summary>
		/// Same UI-thread handoff as deviceChanged, for a newly added device.
		/// </summary>
		private void deviceAdded(DeviceChangedArgs args)
		{
			if(deviceListView.InvokeRequired) {
				// addDeviceToList appends at the end, so the row order keeps matching the devices
				// list only while AppSettings also appends new devices.
				deviceListView.BeginInvoke((MethodInvoker)delegate { addDeviceToList(args.device); });
			} else {
				addDeviceToList(args.device);
			}
		}

		/// <summary>
		/// Same UI-thread handoff as deviceChanged, for a removed device.
		/// </summary>
		private void deviceRemoved(DeviceChangedArgs args)
		{
			if(deviceListView.InvokeRequired) {
				deviceListView.BeginInvoke((MethodInvoker)delegate { removeDeviceFromList(args.device); });
			} else {
				removeDeviceFromList(args.device);
			}
		}

		/// <summary>
		/// Swaps in the new Device object on the first row with the same deviceID. It then
		/// refreshes the remove button label if the selected device is the one that changed.
		/// </summary>
		private void updateDeviceInList(Device aDevice)
		{
			for(int i = 0; i < deviceListView.Items.Count; i++){
				DeviceListViewItem listItem = (DeviceListViewItem)deviceListView.Items[i];
				if(listItem.device.deviceID.Equals(aDevice.deviceID)) {
					listItem.device = aDevice;
					break;
				}
			}

			//check if selected index is the one that has changed.
			if(deviceListView.SelectedIndices.Count > 0){
				// Only the first selected index matters, because the list view has MultiSelect
				// off.
				int selectedIdx = deviceListView.SelectedIndices[0];
				Device aDev = null;
				// An index past the end of the devices list leaves aDev null, and the button is
				// left as it was.
				if(selectedIdx < AppSettings.sharedInstance.devices.Count) {
					aDev = AppSettings.sharedInstance.devices[selectedIdx];
				}
				if(aDev != null) {
					if(aDev.deviceID.Equals(aDevice.deviceID)) {
						removeButton.Enabled = true;
						// Label rule: no stored passcode gives Authorize, a requested pairing
						// gives ReAuthorize, and otherwise Remove. This matches the three branches
						// of removeButton_Click.
						if(aDev.devicePasscode == null) {
							removeButton.Text = _rm.GetString("strAuthorize");
						} else if(aDev.paringRequested){
							removeButton.Text = _rm.GetString("strReAuthorize");
						} else {
							removeButton.Text = _rm.GetString("strRemove");
						}
					}
				}
			}
		}

		private void addDeviceToList(Device aDevice)
		{
			DeviceListViewItem newItem = new DeviceListViewItem(aDevice);
			deviceListView.Items.Add(newItem);
		}

		private void removeDeviceFromList(Device aDevice)
		{
			for(int i = 0; i < deviceListView.Items.Count; i++) {
				DeviceListViewItem listItem = (DeviceListViewItem)deviceListView.Items[i];
				if(listItem.device.deviceID.Equals(aDevice.deviceID)) {
					deviceListView.Items.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Double-clicking a row acts like pressing the authorize/remove button for the selected
		/// device.
		/// </summary>
		private void deviceListView_DoubleClick(object sender, EventArgs e)
		{
			removeButton_Click(sender, e);
		}

		private void deviceListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(deviceListView.SelectedIndices.Count > 0) {
				int selectedIdx = deviceListView.SelectedIndices[0];
				Device aDev = null;
				// When the selected index has no matching entry in the devices list, the button is
				// disabled rather than acting on the wrong device.
				if(selectedIdx < AppSettings.sharedInstance.devices.Count) {
					aDev = AppSettings.sharedInstance.devices[selectedIdx];
				}
				if(aDev != null) {
					removeButton.Enabled = true;
					if(aDev.devicePasscode == null) {
						removeButton.Text = _rm.GetString("strAuthorize");
					} else if(aDev.paringRequested){
						removeButton.Text = _rm.GetString("strReAuthorize");
					} else {
						removeButton.Text = _rm.GetString("strRemove");
					}
				} else {
					removeButton.Enabled = false;
				}
			} else {
				removeButton.Enabled = false;
			}
		}

		/// <summary>
		/// The action depends on the device state. A missing or empty passcode asks for one. A
		/// requested pairing asks for a new passcode and resets the device. Otherwise the user is
		/// asked to confirm removal.
		/// </summary>
		private void removeButton_Click(object sender, EventArgs e)
		{
			if(deviceListView.SelectedIndices.Count > 0) {
				int selectedIdx = deviceListView.SelectedIndices[0];
				Device aDev = null;
				if(selectedIdx < AppSettings.sharedInstance.devices.Count) {
					aDev = AppSettings.sharedInstance.devices[selectedIdx];
				}

				if(aDev!=null) {

					// First version using unicode left single quote is 3.0.1
					if(aDev.deviceName.Contains("’") && !aDev.versionNumberIsGreater("3.0.1"))
					{
						Logger.Instance.RecordMessage(string.Format("Device Name contains an apostrophe: {0}", aDev.deviceName), Log.MessageType.Informational);
						Logger.Instance.RecordMessage(string.Format("Todo version is : {0}-{1}", aDev.appVersion, aDev.appRevision), Log.MessageType.Informational);
						MessageBox.Show(_rm.GetString("strApostrophePrompt"), _rm.GetString("strApostrophePromptTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					if(aDev.devicePasscode == null || aDev.devicePasscode.Length == 0) {
						DialogResult result;
						PasscodeForm aForm = new PasscodeForm();
						result = aForm.ShowDialog(this);
						if(result == DialogResult.OK) {
							// If the user presses OK with an empty passcode, nothing is stored on
							// the device.
							if(aForm.passcode.Length > 0) {
								aDev.enteredPasscode = aForm.passcode;
							}
							aForm.Close();
							aForm = null;
						}
					} else if(aDev.paringRequested) {
						DialogResult result;
						PasscodeForm aForm = new PasscodeForm();
						result = aForm.ShowDialog(this);
						if(result == DialogResult.OK) {
							if(aForm.passcode.Length > 0) {
								aDev.enteredPasscode = aForm.passcode;
								// Clearing the sync stamp to MinValue, the pairing flag and the
								// stored passcode puts the device back into a first-pairing state,
								// using the newly entered passcode.
								aDev.lastSyncStamp = DateTime.MinValue;
								aDev.paringRequested = false;
								aDev.devicePasscode = null;
							}
							aForm.Close();
							aForm = null;
						}
					} else {
						if(MessageBox.Show(_rm.GetString("strRemoveAuthPrompt"), _rm.GetString("strRemoveAuthPromptTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
							// Only removes the device from AppSettings; this form drops the row
							// when the DeviceRemoved event arrives.
							AppSettings.sharedInstance.removeDevice(aDev);
						}
					}
				}
			}
		}

		private void showWindowCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			AppSettings.sharedInstance.showSettingsAtLaunch = showWindowCheckbox.Checked;
		}

		/// <summary>
		/// Index 0 is a dynamic port and index 1 is a static port typed into networkPort.
		/// </summary>
		private void networkComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(initializingControls) return;
			if(networkComboBox.SelectedIndex == 0) {
				networkPort.Enabled = false;
				networkUpdateButton.Enabled = false;

				DesktopService.Instance.Stop();
				// Port 0 is set before Start for the dynamic choice, and the box is then refilled
				// with the port the service reports afterwards. This also happens when Start
				// fails.
				DesktopService.Instance.Port = 0;
				try
				{
					DesktopService.Instance.Start();
				}
				catch(Exception ex)
				{
					Logger.Instance.RecordMessage("Changing selected service", Log.MessageType.Error);
					Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
					MessageBox.Show(string.Format(_rm.GetString("strElvaTiaStartError"), ex.Message), _rm.GetString("strElvaTiaErrorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				networkPort.Text = string.Format("{0}", DesktopService.Instance.Port);
			} else {
				networkPort.Enabled = true;

				//we need to restart the service with a new port number
				networkUpdateButton_Click(sender, e);
			}
		}

		private void networkPort_TextChanged(object sender, EventArgs e)
		{
			if(initializingControls) return;
			// In dynamic mode the box is disabled and edits never enable the update button.
			if(networkComboBox.SelectedIndex == 1) {
				networkUpdateButton.Enabled = true;
			}
		}

		private void networkUpdateButton_Click(object sender, EventArgs e)
		{
			if((networkComboBox.SelectedIndex == 1) && (networkPort.Text.Length > 0))
			{
				// The text is checked before Stop, so text that does not parse as an int leaves the
				// running service untouched.
				int newPort;
				if(!int.TryParse(networkPort.Text, out newPort))
				{
					MessageBox.Show("The selected port is not a number.  Please choose an alternate port and try again.", "ElvaTia Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}

				// From here on the service is stopped with Port already changed, so if Start
				// throws it remains stopped on the new port until another port or mode is chosen.
				DesktopService.Instance.Stop();
				DesktopService.Instance.Port = newPort;
				try
				{
					DesktopService.Instance.Start();
				}
				catch(SocketException socketException)
				{
					Logger.Instance.RecordMessage("Error restarting service", Log.MessageType.Error);
					Logger.Instance.RecordMessage(socketException, Log.MessageType.Error);
					// Access-denied and address-in-use errors get specific advice; any other
					// socket error, or any other exception below, shows its message.
					if(socketException.SocketErrorCode == SocketError.AccessDenied)
					{
						MessageBox.Show("You do not have priveleges to use the selected port.  Please choose an alternate port and try again.", "ElvaTia Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);	
					} else if(socketException.SocketErrorCode == SocketError.AddressAlreadyInUse) {
						MessageBox.Show("The selected port is already in use.  Please choose an alternate port and try again.", "ElvaTia Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					} else {
						MessageBox.Show(string.Format("ElvaTia process failed to start with error: {0}", socketException.Message), "ElvaTia Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				} 
				catch(Exception exception)
				{
					Logger.Instance.RecordMessage("Error restarting service", Log.MessageType.Error);
					Logger.Instance.RecordMessage(exception, Log.MessageType.Error);
					MessageBox.Show(string.Format("ElvaTia process failed to start with error: {0}", exception.Message), "ElvaTia Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			
		}

		private void autoLaunchCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			// Load's assignment is skipped; afterwards launchAtLogin simply follows the checkbox
			// state.
			if(initializingControls) return;
			if(autoLaunchCheckbox.Checked) {
				AppSettings.sharedInstance.launchAtLogin = true;
			} else {
				AppSettings.sharedInstance.launchAtLogin = false;
			}
		}

		private void Preferences_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Lets the owner know this window is gone when it closes, and stops the device events
			// that would reach its closed list.
			AppSettings.sharedInstance.DeviceChanged -= new DeviceChangedHandler(deviceChanged);
			AppSettings.sharedInstance.DeviceAdded -= new DeviceAddedHandler(deviceAdded);
			AppSettings.sharedInstance.DeviceRemoved -= new DeviceRemovedHandler(deviceRemoved);
			// Called after the event subscriptions are removed, once the form is closed.
			ElvaTiaPreferences.Instance.FormWasClosed();
		}

		private void checkUpdateButton_Click(object sender, EventArgs e)
		{
			// Without a network connection no version lookup is tried.
			if(!SoftwareUpgradeUtils.hasValidNetworkConnection())
			{
				MessageBox.Show("No Internet Connection", "ElvaTia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if(SoftwareUpdate.isUpdateAvailableForVersion(version))
			{
				// When a newer version exists, the download URL is opened with the system's
				// default handler.
				System.Diagnostics.Process.Start(SoftwareUpdate.DOWNLOAD_URL);
			}
			else if(SoftwareUpdate.LatestVersion == null)
			{
				// The latest version could not be fetched, so nothing is known to be up to date.
				MessageBox.Show("No Internet Connection", "ElvaTia", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else{
				MessageBox.Show("ElvaTia is up to date!", "ElvaTia", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Besides saving the flag, switching it on starts the SoftwareUpdate process and switching
		/// it off stops it. Load's assignment is skipped, so opening the window does not start or
		/// stop it.
		/// </summary>
		private void updatesCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			if(initializingControls) return;
			if(updatesCheckbox.Checked) {
				AppSettings.sharedInstance.autoCheckForUpdates = true;
				SoftwareUpdate.startUpdateProcess();
			} else {
				AppSettings.sharedInstance.autoCheckForUpdates = false;
				SoftwareUpdate.stopUpdateProcess();
			}
		}
	}
}
