namespace NexusInstaller
{
    partial class Licence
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Licence));
            txtLicence = new System.Windows.Forms.RichTextBox();
            SuspendLayout();
            // 
            // txtLicence
            // 
            txtLicence.Dock = System.Windows.Forms.DockStyle.Fill;
            txtLicence.Location = new System.Drawing.Point(0, 0);
            txtLicence.Name = "txtLicence";
            txtLicence.ReadOnly = true;
            txtLicence.Size = new System.Drawing.Size(800, 450);
            txtLicence.TabIndex = 0;
            txtLicence.Text = "";
            // 
            // Licence
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(txtLicence);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "Licence";
            Text = "Licence agreement";
            Load += Licence_Load;
            ResumeLayout(false);
        }

        private System.Windows.Forms.RichTextBox txtLicence;
    }
}
