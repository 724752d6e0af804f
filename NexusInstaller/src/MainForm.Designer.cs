namespace NexusInstaller
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            wizardTabs = new WizardControl();
            stepWelcome = new System.Windows.Forms.TabPage();
            btnReadLicence = new System.Windows.Forms.Button();
            lblWelcome = new System.Windows.Forms.Label();
            chkAccept = new System.Windows.Forms.CheckBox();
            btnStart = new System.Windows.Forms.Button();
            stepInstallMsix = new System.Windows.Forms.TabPage();
            txtInstallMsixLog = new System.Windows.Forms.TextBox();
            btnExit = new System.Windows.Forms.Button();
            wizardTabs.SuspendLayout();
            stepWelcome.SuspendLayout();
            stepInstallMsix.SuspendLayout();
            SuspendLayout();
            // 
            // wizardTabs
            // 
            wizardTabs.Controls.Add(stepWelcome);
            wizardTabs.Controls.Add(stepInstallMsix);
            wizardTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            wizardTabs.Location = new System.Drawing.Point(0, 0);
            wizardTabs.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            wizardTabs.Multiline = true;
            wizardTabs.Name = "wizardTabs";
            wizardTabs.SelectedIndex = 0;
            wizardTabs.Size = new System.Drawing.Size(975, 608);
            wizardTabs.TabIndex = 1;
            // 
            // stepWelcome
            // 
            stepWelcome.BackgroundImage = (System.Drawing.Image)resources.GetObject("stepWelcome.BackgroundImage");
            stepWelcome.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            stepWelcome.Controls.Add(btnReadLicence);
            stepWelcome.Controls.Add(lblWelcome);
            stepWelcome.Controls.Add(chkAccept);
            stepWelcome.Controls.Add(btnStart);
            stepWelcome.Location = new System.Drawing.Point(0, 0);
            stepWelcome.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            stepWelcome.Name = "stepWelcome";
            stepWelcome.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            stepWelcome.Size = new System.Drawing.Size(975, 608);
            stepWelcome.TabIndex = 0;
            stepWelcome.Text = "stepWelcome";
            stepWelcome.UseVisualStyleBackColor = true;
            // 
            // btnReadLicence
            // 
            btnReadLicence.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnReadLicence.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnReadLicence.Location = new System.Drawing.Point(333, 434);
            btnReadLicence.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            btnReadLicence.Name = "btnReadLicence";
            btnReadLicence.Size = new System.Drawing.Size(390, 34);
            btnReadLicence.TabIndex = 5;
            btnReadLicence.Text = "Read license agreement";
            btnReadLicence.UseVisualStyleBackColor = true;
            btnReadLicence.Click += btnReadLicence_Click;
            // 
            // lblWelcome
            // 
            lblWelcome.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            lblWelcome.AutoSize = true;
            lblWelcome.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblWelcome.ForeColor = System.Drawing.Color.Black;
            lblWelcome.Location = new System.Drawing.Point(333, 222);
            lblWelcome.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lblWelcome.MaximumSize = new System.Drawing.Size(600, 0);
            lblWelcome.Name = "lblWelcome";
            lblWelcome.Size = new System.Drawing.Size(590, 84);
            lblWelcome.TabIndex = 4;
            lblWelcome.Text = "This Setup wizard will install Insight on your computer. If you have any problems during installation please contact us at: support@DorvaDor.com\r\n";
            // 
            // chkAccept
            // 
            chkAccept.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            chkAccept.AutoSize = true;
            chkAccept.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            chkAccept.ForeColor = System.Drawing.Color.Black;
            chkAccept.Location = new System.Drawing.Point(321, 561);
            chkAccept.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            chkAccept.Name = "chkAccept";
            chkAccept.Size = new System.Drawing.Size(229, 29);
            chkAccept.TabIndex = 1;
            chkAccept.Text = "I accept the agreement";
            chkAccept.UseVisualStyleBackColor = true;
            chkAccept.CheckedChanged += chkAccept_CheckedChanged;
            // 
            // btnStart
            // 
            btnStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnStart.Location = new System.Drawing.Point(844, 555);
            btnStart.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            btnStart.Name = "btnStart";
            btnStart.Size = new System.Drawing.Size(112, 34);
            btnStart.TabIndex = 0;
            btnStart.Text = "Install";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += btnStart_Click;
            // 
            // stepInstallMsix
            // 
            stepInstallMsix.BackgroundImage = (System.Drawing.Image)resources.GetObject("stepInstallMsix.BackgroundImage");
            stepInstallMsix.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            stepInstallMsix.Controls.Add(txtInstallMsixLog);
            stepInstallMsix.Controls.Add(btnExit);
            stepInstallMsix.Location = new System.Drawing.Point(0, 0);
            stepInstallMsix.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            stepInstallMsix.Name = "stepInstallMsix";
            stepInstallMsix.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            stepInstallMsix.Size = new System.Drawing.Size(975, 608);
            stepInstallMsix.TabIndex = 1;
            stepInstallMsix.Text = "InstallPackage";
            stepInstallMsix.UseVisualStyleBackColor = true;
            // 
            // txtInstallMsixLog
            // 
            txtInstallMsixLog.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtInstallMsixLog.BackColor = System.Drawing.Color.White;
            txtInstallMsixLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtInstallMsixLog.Location = new System.Drawing.Point(326, 189);
            txtInstallMsixLog.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            txtInstallMsixLog.Multiline = true;
            txtInstallMsixLog.Name = "txtInstallMsixLog";
            txtInstallMsixLog.ReadOnly = true;
            txtInstallMsixLog.Size = new System.Drawing.Size(630, 341);
            txtInstallMsixLog.TabIndex = 1;
            // 
            // btnExit
            // 
            btnExit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnExit.Location = new System.Drawing.Point(844, 555);
            btnExit.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            btnExit.Name = "btnExit";
            btnExit.Size = new System.Drawing.Size(112, 34);
            btnExit.TabIndex = 0;
            btnExit.Text = "Exit";
            btnExit.UseVisualStyleBackColor = true;
            btnExit.Click += BtnExit_Click;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(975, 608);
            Controls.Add(wizardTabs);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            MaximizeBox = false;
            Name = "MainForm";
            Text = "Nexus installer";
            Load += MainForm_Load;
            wizardTabs.ResumeLayout(false);
            stepWelcome.ResumeLayout(false);
            stepWelcome.PerformLayout();
            stepInstallMsix.ResumeLayout(false);
            stepInstallMsix.PerformLayout();
            ResumeLayout(false);
        }

        private WizardControl wizardTabs;
        private System.Windows.Forms.TabPage stepWelcome;
        private System.Windows.Forms.TabPage stepInstallMsix;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.CheckBox chkAccept;
        private System.Windows.Forms.Label lblWelcome;
        private System.Windows.Forms.Button btnReadLicence;
        private System.Windows.Forms.TextBox txtInstallMsixLog;
    }
}
