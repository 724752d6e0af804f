using System;
using System.Windows.Forms;

namespace NexusInstaller
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }

    /// <summary>
    /// Patch for Issue #3267
    /// .NET Core (but not Application Framework) projects do not enable VisualStyles by default.
    /// See discussion of this bug at
    /// https://github.com/dotnet/winforms/issues/3127
    /// and
    /// https://github.com/dotnet/winforms/discussions/3160
    /// This is required to display in color, not just in monochrome.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// These settings must run before the first window is created, or WinForms throws.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
            // .NET Framework 4.8 (and Mono) has no SetHighDpiMode.
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
