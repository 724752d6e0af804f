using System.Drawing;
using System.Windows.Forms;

namespace NexusInstaller
{
    /// <summary>
    /// A TabControl whose pages are the wizard's steps: the step is chosen by code (SelectedTab),
    /// the tab headers are not shown and each page fills the whole control.
    /// </summary>
    public class WizardControl : TabControl
    {
        public override Rectangle DisplayRectangle => ClientRectangle;
    }
}
