/*
 * Shows a Device as a list row with four columns: device name, app name, pairing status and last
 * sync time. The constructor adds the columns in that order, and the device setter later rewrites
 * the same columns by index.
 */
using System.Windows.Forms;

namespace ElvaTia
{
    class DeviceListViewItem : ListViewItem
    {
		private Device _device;
		
		/// <summary>
		/// The setter writes SubItems[0..3] by index, so it relies on the four columns the
		/// constructor created. It rewrites the row text before storing the new device.
		/// </summary>
		public Device device {
			get {
				return _device;
			}
			set {
                this.SubItems[0].Text = value.deviceName;
                this.SubItems[1].Text = value.appName;
                // Status is "Pending" when there is no passcode or paringRequested is set, and
                // "Authorized" otherwise.
                if (value.devicePasscode == null) {
                    this.SubItems[2].Text = "Pending";
                } else if (value.paringRequested) {
                    this.SubItems[2].Text = "Pending";
                } else {
                    this.SubItems[2].Text = "Authorized";
                }
                
                // DateTime.MinValue marks a device that has never synced. Any other stamp is
                // converted to local time in the short "g" date and time format.
                if (value.lastSyncStamp.Equals(System.DateTime.MinValue)) {
                    this.SubItems[3].Text = "never";
                } else {
                    this.SubItems[3].Text = value.lastSyncStamp.ToLocalTime().ToString("g");
                }
				this._device = value;
			}
		}
		
		public DeviceListViewItem(Device aDevice) : base(aDevice.deviceName)	
        {
			this.SubItems.Add(aDevice.appName);
            if (aDevice.devicePasscode == null) {
                this.SubItems.Add("Pending");
            } else if (aDevice.paringRequested) {
                this.SubItems.Add("Pending");
            } else {
                this.SubItems.Add("Authorized");
            }
            if (aDevice.lastSyncStamp.Equals(System.DateTime.MinValue)) {
                this.SubItems.Add("never");
            } else {
                this.SubItems.Add(aDevice.lastSyncStamp.ToLocalTime().ToString("g"));
            }
			this._device = aDevice;
		}
    }
}
