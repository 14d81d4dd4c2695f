/*
 * A fixed-size dialog with one text box for a passcode. Enter presses OK and Escape presses
 * Cancel, and either one closes the dialog with that button's DialogResult, after which the caller
 * reads passcode. The text comes back exactly as typed, with no trimming and no check for empty
 * input.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElvaTia
{
	/// <summary>
	/// Asks for the passcode a device is to be authorized with.
	/// </summary>
	public class PasscodeForm : Form
	{
		private TextBox passcodeTextBox;

		public PasscodeForm()
		{
			Label promptLabel = new Label();
			promptLabel.Text = "Enter the passcode to authorize this device with:";
			promptLabel.Location = new Point(12, 12);
			promptLabel.AutoSize = true;

			passcodeTextBox = new TextBox();
			passcodeTextBox.Location = new Point(12, 36);
			passcodeTextBox.Size = new Size(276, 20);

			Button okButton = new Button();
			okButton.Text = "OK";
			// Giving the button a DialogResult makes a click close the modal dialog with that
			// result, so no click handler is needed.
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(132, 68);

			Button cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(213, 68);

			Text = "Authorize Device";
			ClientSize = new Size(300, 104);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { promptLabel, passcodeTextBox, okButton, cancelButton });
		}

		public string passcode
		{
			get { return passcodeTextBox.Text; }
		}
	}
}
