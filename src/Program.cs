using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.ConstrainedExecution;

namespace ElvaTia
{
	/// <summary>
	/// Main ElvaTia Execution Context
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>

		[STAThread]
		static void Main()
		{
			bool createdNew;
			// A Local\ mutex is per session, giving one instance per logged-in user. The using
			// holds it until Application.Run returns.
			using (new Mutex(false, @"Local\ElvaTia", out createdNew)) {
				if (createdNew == false)
				{
					// Another instance is already running
					MessageBox.Show ("ElvaTia is already running",
						"ElvaTia",
						MessageBoxButtons.OK,
						MessageBoxIcon.Hand);
					// No message loop is running yet, so Main simply returns.
					Application.Exit();
				} else {
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(MainForm.Instance);					
				}
			}
		}
	}
}
