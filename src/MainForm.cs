using System;
using System.Drawing;
using System.Windows.Forms;

namespace ElvaTia
{
	/// <summary>
	/// The hidden main window. It owns the tray icon and sets the program going when it loads.
	/// </summary>
	class MainForm : Form
	{
		private static MainForm instance = null;
		public static MainForm Instance {
			get {
				lock (typeof(MainForm)) {
					if (instance == null) {
						instance = new MainForm();
					}
					return instance;
				}
			}
		}

		private NotifyIcon trayIcon;

		MainForm()
		{
			Text = "ElvaTia";
			ShowInTaskbar = false;

			ContextMenuStrip trayMenu = new ContextMenuStrip();
			trayMenu.Items.Add("Preferences...", null, preferencesMenuItem_Click);
			trayMenu.Items.Add("Quit", null, quitMenuItem_Click);

			trayIcon = new NotifyIcon();
			trayIcon.Text = "ElvaTia";
			trayIcon.Icon = Icon.FromHandle(Properties.Resources.desktop_sync_app_icon_128x128.GetHicon());
			trayIcon.ContextMenuStrip = trayMenu;
			trayIcon.Visible = true;
		}

		/// <summary>
		/// The window never shows. The first call, from Application.Run, sets the program going.
		/// </summary>
		protected override void SetVisibleCore(bool value)
		{
			if (!IsHandleCreated)
			{
				CreateHandle();
				start();
			}
			base.SetVisibleCore(false);
		}

		private void start()
		{
			TodoDBManager.Instance.init();
			OutlookSyncService.Instance.init();
			try
			{
				DesktopService.Instance.Start();
			}
			catch (Exception ex)
			{
				Logger.Instance.RecordMessage("Error starting service", Log.MessageType.Error);
				Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
				MessageBox.Show(string.Format(Resources.ElvaTiaStrings.strElvaTiaStartError, ex.Message), Resources.ElvaTiaStrings.strElvaTiaErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			SoftwareUpdate.startUpdateProcess();
			// The first sync runs on its own thread, so it goes ahead while Preferences is open.
			OutlookSyncService.Instance.performFullSync();
			if (AppSettings.sharedInstance.showSettingsAtLaunch)
			{
				BeginInvoke((MethodInvoker)delegate { ElvaTiaPreferences.Instance.ShowPreferences(); });
			}
		}

		/// <summary>
		/// Shows a balloon on the tray icon. Callers on other threads, such as the update check,
		/// are passed to the UI thread.
		/// </summary>
		public void showTip(string title, string text)
		{
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate { showTip(title, text); });
				return;
			}
			trayIcon.ShowBalloonTip(10000, title, text, ToolTipIcon.Info);
		}

		private void preferencesMenuItem_Click(object sender, EventArgs e)
		{
			ElvaTiaPreferences.Instance.ShowPreferences();
		}

		private void quitMenuItem_Click(object sender, EventArgs e)
		{
			DesktopService.Instance.Stop();
			SoftwareUpdate.stopUpdateProcess();
			trayIcon.Visible = false;
			Application.Exit();
			// Under Mono, an Exit while Preferences is open ends only its modal loop: the loop of
			// Application.Run is ended once it runs again.
			Application.Idle += delegate { Application.ExitThread(); };
		}
	}
}
