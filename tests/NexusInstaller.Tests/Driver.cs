/*
 * Runs as a separate process that builds and shows the installer's MainForm, then drives its
 * controls directly instead of through Application.Run. Pump keeps the message loop turning until
 * the Start button reads "Install". Then one scenario is chosen by args[0] ("licence", "refuse" or
 * "install"), and the results are printed as key=value lines for the parent test to read. Any
 * other argument prints only the title.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NexusInstaller;

namespace NexusInstaller.Tests
{
    /// <summary>
    /// The child the tests start: opens the installer's MainForm in this process, does one job through its
    /// controls and prints what the form then shows, one "key=value" a line.
    /// </summary>
    public static class Driver
    {
        public static int Main(string[] args)
        {
            var form = new MainForm();
            form.Show();
            Button start = Find<Button>(form, "btnStart"), exit = Find<Button>(form, "btnExit");
            CheckBox accept = Find<CheckBox>(form, "chkAccept");
            TabControl tabs = Find<TabControl>(form, "wizardTabs");
            // Pump gives up after 30 seconds without an error, so the title is printed even if the
            // button never changed.
            Pump(() => start.Text == "Install");
            Console.WriteLine("title=" + form.Text);
            switch (args[0])
            {
                case "licence":
                    Find<Button>(form, "btnReadLicence").PerformClick();
                    // The click opens a Licence form; First throws if none had opened when Pump
                    // returned.
                    Pump(() => Application.OpenForms.OfType<Licence>().Any(l => l.Visible));
                    Form licence = Application.OpenForms.OfType<Licence>().First();
                    Console.WriteLine("licence.title=" + licence.Text);
                    // Only the licence text's first line is printed.
                    Console.WriteLine("licence.text=" + Find<RichTextBox>(licence, "txtLicence").Lines[0]);
                    break;
                case "refuse":
                    // Enabled is printed before the licence is accepted. Start is then clicked
                    // anyway, and the tab that ends up selected is printed. Setting Checked raises
                    // the checkbox's change event at once, so each following print shows how Start
                    // follows the box.
                    Console.WriteLine("install.enabled=" + start.Enabled);
                    start.PerformClick();
                    Console.WriteLine("step=" + tabs.SelectedTab.Name);
                    accept.Checked = true;
                    Console.WriteLine("accepted.install.enabled=" + start.Enabled);
                    accept.Checked = false;
                    Console.WriteLine("unaccepted.install.enabled=" + start.Enabled);
                    break;
                case "install":
                    // The click runs the setup and pumps messages until the shell ends, which it does not
                    // before the form exits: a timer looks at the form meanwhile and clicks Exit.
                    var watch = Stopwatch.StartNew();
                    // A Forms timer ticks on the UI thread, so it runs inside the message pumping
                    // that the Start click keeps going.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        // The tick waits until Exit is enabled or 20 seconds have passed. On a
                        // timeout it still prints the state and then ends the process with code 1.
                        if (!exit.Enabled && watch.Elapsed.TotalSeconds < 20) return;
                        timer.Stop();
                        Console.WriteLine("step=" + tabs.SelectedTab.Name);
                        Console.WriteLine("exit.enabled=" + exit.Enabled);
                        // Newlines in the log become "|" so the whole log fits on one key=value
                        // line.
                        Console.WriteLine("log=" + Find<TextBox>(form, "txtInstallMsixLog").Text.Replace(Environment.NewLine, "|"));
                        // "itm" is taken relative to the working directory, and sorting the names
                        // keeps the printed order stable.
                        Console.WriteLine("extracted=" + string.Join(",", Directory.GetFiles("itm").Select(Path.GetFileName).OrderBy(n => n)));
                        // Flushing first makes sure every printed line is written before either
                        // branch ends the run.
                        Console.Out.Flush();
                        if (exit.Enabled) exit.PerformClick();
                        else Environment.Exit(1);
                    };
                    accept.Checked = true;
                    timer.Start();
                    start.PerformClick();
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Searches all nested controls by name. Indexing throws if no control has that name, and
        /// the cast throws if the control is of another type.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        /// <summary>
        /// Turns the message loop with DoEvents every 10 ms until done holds or 30 seconds pass. It
        /// returns silently on a timeout, so callers find out only from what they read next.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < 30)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
