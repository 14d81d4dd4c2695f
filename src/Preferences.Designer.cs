namespace ElvaTia
{
	partial class Preferences
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preferences));
            this.button1 = new System.Windows.Forms.Button();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.generalButton = new System.Windows.Forms.ToolStripButton();
            this.devicesButton = new System.Windows.Forms.ToolStripButton();
            this.advancedButton = new System.Windows.Forms.ToolStripButton();
            this.aboutButton = new System.Windows.Forms.ToolStripButton();
            this.generalPanel = new System.Windows.Forms.Panel();
            this.checkUpdateButton = new System.Windows.Forms.Button();
            this.updatesCheckbox = new System.Windows.Forms.CheckBox();
            this.showWindowCheckbox = new System.Windows.Forms.CheckBox();
            this.autoLaunchCheckbox = new System.Windows.Forms.CheckBox();
            this.devicesPanel = new System.Windows.Forms.Panel();
            this.removeButton = new System.Windows.Forms.Button();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.Device = new System.Windows.Forms.ColumnHeader();
            this.Application = new System.Windows.Forms.ColumnHeader();
            this.Status = new System.Windows.Forms.ColumnHeader();
            this.LastSync = new System.Windows.Forms.ColumnHeader();
            this.advancedPanel = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.networkUpdateButton = new System.Windows.Forms.Button();
            this.networkPort = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.networkComboBox = new System.Windows.Forms.ComboBox();
            this.aboutPanel = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.buildLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolStrip1.SuspendLayout();
            this.generalPanel.SuspendLayout();
            this.devicesPanel.SuspendLayout();
            this.advancedPanel.SuspendLayout();
            this.aboutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.CanOverflow = false;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.generalButton,
            this.devicesButton,
            this.advancedButton,
            this.aboutButton});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // generalButton
            // 
            this.generalButton.AutoToolTip = false;
            this.generalButton.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.generalButton, "generalButton");
            this.generalButton.Name = "generalButton";
            this.generalButton.Click += new System.EventHandler(this.generalButton_Click);
            // 
            // devicesButton
            // 
            this.devicesButton.AutoToolTip = false;
            resources.ApplyResources(this.devicesButton, "devicesButton");
            this.devicesButton.Name = "devicesButton";
            this.devicesButton.Click += new System.EventHandler(this.devicesButton_Click);
            // 
            // advancedButton
            // 
            this.advancedButton.AutoToolTip = false;
            resources.ApplyResources(this.advancedButton, "advancedButton");
            this.advancedButton.Name = "advancedButton";
            this.advancedButton.Click += new System.EventHandler(this.advancedButton_Click);
            // 
            // aboutButton
            // 
            this.aboutButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.aboutButton.AutoToolTip = false;
            resources.ApplyResources(this.aboutButton, "aboutButton");
            this.aboutButton.Name = "aboutButton";
            this.aboutButton.Click += new System.EventHandler(this.aboutButton_Click);
            // 
            // generalPanel
            // 
            this.generalPanel.BackColor = System.Drawing.SystemColors.Control;
            this.generalPanel.Controls.Add(this.checkUpdateButton);
            this.generalPanel.Controls.Add(this.updatesCheckbox);
            this.generalPanel.Controls.Add(this.showWindowCheckbox);
            this.generalPanel.Controls.Add(this.autoLaunchCheckbox);
            resources.ApplyResources(this.generalPanel, "generalPanel");
            this.generalPanel.Name = "generalPanel";
            // 
            // checkUpdateButton
            // 
            resources.ApplyResources(this.checkUpdateButton, "checkUpdateButton");
            this.checkUpdateButton.Name = "checkUpdateButton";
            this.checkUpdateButton.UseVisualStyleBackColor = true;
            this.checkUpdateButton.Click += new System.EventHandler(this.checkUpdateButton_Click);
            // 
            // updatesCheckbox
            // 
            resources.ApplyResources(this.updatesCheckbox, "updatesCheckbox");
            this.updatesCheckbox.Name = "updatesCheckbox";
            this.updatesCheckbox.UseVisualStyleBackColor = true;
            this.updatesCheckbox.CheckedChanged += new System.EventHandler(this.updatesCheckbox_CheckedChanged);
            // 
            // showWindowCheckbox
            // 
            resources.ApplyResources(this.showWindowCheckbox, "showWindowCheckbox");
            this.showWindowCheckbox.Name = "showWindowCheckbox";
            this.showWindowCheckbox.UseVisualStyleBackColor = true;
            this.showWindowCheckbox.CheckedChanged += new System.EventHandler(this.showWindowCheckbox_CheckedChanged);
            // 
            // autoLaunchCheckbox
            // 
            resources.ApplyResources(this.autoLaunchCheckbox, "autoLaunchCheckbox");
            this.autoLaunchCheckbox.Name = "autoLaunchCheckbox";
            this.autoLaunchCheckbox.UseVisualStyleBackColor = true;
            this.autoLaunchCheckbox.CheckedChanged += new System.EventHandler(this.autoLaunchCheckbox_CheckedChanged);
            // 
            // devicesPanel
            // 
            this.devicesPanel.BackColor = System.Drawing.SystemColors.Control;
            this.devicesPanel.Controls.Add(this.removeButton);
            this.devicesPanel.Controls.Add(this.deviceListView);
            resources.ApplyResources(this.devicesPanel, "devicesPanel");
            this.devicesPanel.Name = "devicesPanel";
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // deviceListView
            // 
            this.deviceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Device,
            this.Application,
            this.Status,
            this.LastSync});
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.deviceListView.HideSelection = false;
            resources.ApplyResources(this.deviceListView, "deviceListView");
            this.deviceListView.MultiSelect = false;
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            this.deviceListView.SelectedIndexChanged += new System.EventHandler(this.deviceListView_SelectedIndexChanged);
            this.deviceListView.DoubleClick += new System.EventHandler(this.deviceListView_DoubleClick);
            // 
            // Device
            // 
            resources.ApplyResources(this.Device, "Device");
            // 
            // Application
            // 
            resources.ApplyResources(this.Application, "Application");
            // 
            // Status
            // 
            resources.ApplyResources(this.Status, "Status");
            // 
            // LastSync
            // 
            resources.ApplyResources(this.LastSync, "LastSync");
            // 
            // advancedPanel
            // 
            this.advancedPanel.Controls.Add(this.label8);
            this.advancedPanel.Controls.Add(this.groupBox1);
            this.advancedPanel.Controls.Add(this.networkUpdateButton);
            this.advancedPanel.Controls.Add(this.networkPort);
            this.advancedPanel.Controls.Add(this.label7);
            this.advancedPanel.Controls.Add(this.label6);
            this.advancedPanel.Controls.Add(this.networkComboBox);
            this.advancedPanel.Controls.Add(this.button1);
            resources.ApplyResources(this.advancedPanel, "advancedPanel");
            this.advancedPanel.Name = "advancedPanel";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.MaximumSize = new System.Drawing.Size(330, 0);
            this.label8.Name = "label8";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // networkUpdateButton
            // 
            resources.ApplyResources(this.networkUpdateButton, "networkUpdateButton");
            this.networkUpdateButton.Name = "networkUpdateButton";
            this.networkUpdateButton.UseVisualStyleBackColor = true;
            this.networkUpdateButton.Click += new System.EventHandler(this.networkUpdateButton_Click);
            // 
            // networkPort
            // 
            resources.ApplyResources(this.networkPort, "networkPort");
            this.networkPort.Name = "networkPort";
            this.networkPort.TextChanged += new System.EventHandler(this.networkPort_TextChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // networkComboBox
            // 
            this.networkComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.networkComboBox.FormattingEnabled = true;
            this.networkComboBox.Items.AddRange(new object[] {
            resources.GetString("networkComboBox.Items"),
            resources.GetString("networkComboBox.Items1")});
            resources.ApplyResources(this.networkComboBox, "networkComboBox");
            this.networkComboBox.Name = "networkComboBox";
            this.networkComboBox.SelectedIndexChanged += new System.EventHandler(this.networkComboBox_SelectedIndexChanged);
            // 
            // aboutPanel
            // 
            this.aboutPanel.Controls.Add(this.label3);
            this.aboutPanel.Controls.Add(this.buildLabel);
            this.aboutPanel.Controls.Add(this.label5);
            this.aboutPanel.Controls.Add(this.label4);
            this.aboutPanel.Controls.Add(this.versionLabel);
            this.aboutPanel.Controls.Add(this.label2);
            this.aboutPanel.Controls.Add(this.label1);
            this.aboutPanel.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.aboutPanel, "aboutPanel");
            this.aboutPanel.Name = "aboutPanel";
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.Color.DarkRed;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // buildLabel
            // 
            resources.ApplyResources(this.buildLabel, "buildLabel");
            this.buildLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.buildLabel.Name = "buildLabel";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label4.Name = "label4";
            // 
            // versionLabel
            // 
            resources.ApplyResources(this.versionLabel, "versionLabel");
            this.versionLabel.Name = "versionLabel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::ElvaTia.Properties.Resources.desktop_sync_app_icon_128x128;
            this.pictureBox1.InitialImage = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // Preferences
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.generalPanel);
            this.Controls.Add(this.aboutPanel);
            this.Controls.Add(this.advancedPanel);
            this.Controls.Add(this.devicesPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Preferences";
            this.Load += new System.EventHandler(this.Preferences_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Preferences_FormClosed);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.generalPanel.ResumeLayout(false);
            this.generalPanel.PerformLayout();
            this.devicesPanel.ResumeLayout(false);
            this.advancedPanel.ResumeLayout(false);
            this.advancedPanel.PerformLayout();
            this.aboutPanel.ResumeLayout(false);
            this.aboutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton generalButton;
		private System.Windows.Forms.ToolStripButton devicesButton;
        private System.Windows.Forms.ToolStripButton advancedButton;
		private System.Windows.Forms.ToolStripButton aboutButton;
		private System.Windows.Forms.Panel generalPanel;
		private System.Windows.Forms.Panel devicesPanel;
        private System.Windows.Forms.Panel advancedPanel;
		private System.Windows.Forms.CheckBox autoLaunchCheckbox;
		private System.Windows.Forms.Button checkUpdateButton;
		private System.Windows.Forms.CheckBox updatesCheckbox;
		private System.Windows.Forms.CheckBox showWindowCheckbox;
		private System.Windows.Forms.ListView deviceListView;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.ColumnHeader Device;
		private System.Windows.Forms.ColumnHeader Application;
		private System.Windows.Forms.ColumnHeader Status;
		private System.Windows.Forms.ColumnHeader LastSync;
		private System.Windows.Forms.Panel aboutPanel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button networkUpdateButton;
		private System.Windows.Forms.TextBox networkPort;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox networkComboBox;
		private System.Windows.Forms.Label buildLabel;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label8;
	}
}
