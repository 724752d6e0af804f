/*
 * Fills a read-only text box with the licence resource text when the window loads.
 */
using System;
using System.Windows.Forms;

namespace NexusInstaller
{
    public partial class Licence : Form
    {
        public Licence()
        {
            InitializeComponent();
        }

        private void Licence_Load(object sender, EventArgs e)
        {
            txtLicence.Text = NexusInstaller.Properties.Resources.Licence;
        }
    }
}
