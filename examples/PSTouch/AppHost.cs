// The Android system's part for the PSTouch app: starts MainActivity as the launcher does, delivers
// taps, typed text, menu items and list picks to the activity on top, plugs the simulated instrument
// (stubs/Instrument) in over USB or Bluetooth, and prints the visible screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using com.calnoren.pstouch;
using Instrument;

namespace PSTouchHost
{
    public sealed class AppHost : IDisposable
    {
        public readonly SimulatedPotentiostat Instrument = new SimulatedPotentiostat();
        public MainActivity Main { get; private set; }
        int shownSeen;

        /// <summary>A new app process with its data under dataDir (a fresh temp folder when null).</summary>
        public AppHost(string dataDir = null)
        {
            Host.DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "pstouch-" + Guid.NewGuid().ToString("N"));
            Host.ExternalDir = Path.Combine(Host.DataDir, "external");
            Directory.CreateDirectory(Host.ExternalDir);
        }

        /// <summary>Starts MainActivity (OnCreate/OnStart/OnResume) and waits until its start work is done and the main
        /// thread is idle. On a first start the app copies its files on a worker thread behind a modal "One moment
        /// please" dialog and only then loads the editor's method; on a device no touch reaches the app before.</summary>
        public MainActivity Start()
        {
            Main = ActivityManager.Launch<MainActivity>();
            var end = Environment.TickCount64 + 60000;
            while (!MainThread.Invoke(() => AppSession.MethodForEditor != null))
            {
                if (Environment.TickCount64 > end) throw new TimeoutException("the app's start work did not end");
                Thread.Sleep(20);
            }
            Idle();
            return Main;
        }

        public static void Idle(int millis = 5000) => MainThread.WaitIdle(millis);

        /// <summary>The activity the user sees: the top of the stack (a tab's activity shows inside the main screen's tab host).</summary>
        public Activity Top => ActivityManager.Top;

        /// <summary>The view named id (a Resource.Id name) in the top activity, else in any activity below it; a shown
        /// view before a hidden one.</summary>
        public View Find(string id)
        {
            foreach (var shownOnly in new[] { true, false })
                foreach (var a in ActivityManager.Stack.Reverse())
                {
                    var v = a.ContentRoot == null ? null : FindIn(a.ContentRoot, id, shownOnly);
                    if (v != null) return v;
                }
            throw new ArgumentException("no view " + id + " on the screen");
        }

        static View FindIn(View v, string id, bool shownOnly)
        {
            if (shownOnly && v.Visibility == ViewStates.Gone) return null;
            if (v.Id > 0 && AppResources.NameOf("Id", v.Id) == id) return v;
            if (v is ViewGroup g) foreach (var c in g.Children) { var f = FindIn(c, id, shownOnly); if (f != null) return f; }
            return null;
        }

        public void Tap(string id) { var v = Find(id); MainThread.Invoke(() => v.Tap()); Idle(); }

        public void Type(string id, string text) { var v = (EditText)Find(id); MainThread.Invoke(() => v.Type(text)); Idle(); }

        /// <summary>Taps row n of the list (or picks item n of the spinner) named id.</summary>
        public void Row(string id, int n)
        {
            var v = Find(id);
            MainThread.Invoke(() =>
            {
                if (v is Spinner s) s.Pick(n);
                else if (v is ListView l) l.PerformItemClick(l.Adapter.GetView(n, null, l), n, n);
            });
            Idle();
        }

        /// <summary>The first row of the list named id whose text holds text.</summary>
        public int RowOf(string id, string text)
        {
            var l = (ListView)Find(id);
            return MainThread.Invoke(() =>
            {
                for (int i = 0; i < l.Adapter.Count; i++)
                {
                    var row = new StringBuilder();
                    Describe(l.Adapter.GetView(i, null, l), row);
                    if (row.ToString().Contains(text)) return i;
                }
                throw new ArgumentException("no row " + text + " in " + id);
            });
        }

        /// <summary>Selects the options menu item with this title or id name on the top activity (the main screen's menu for a tab).</summary>
        public bool Menu(string titleOrId)
        {
            var a = ActivityManager.Top;
            var menu = a.BuildOptionsMenu();
            var item = Enumerable.Range(0, menu.Size()).Select(menu.GetItem)
                .FirstOrDefault(i => string.Equals(i.TitleFormatted, titleOrId, StringComparison.OrdinalIgnoreCase) || AppResources.NameOf("Id", i.ItemId) == titleOrId)
                ?? throw new ArgumentException("no menu item " + titleOrId);
            var r = a.SelectMenuItem(item.ItemId);
            Idle();
            return r;
        }

        /// <summary>Presses the button with this text on the newest open dialog that has one.</summary>
        public void Answer(string buttonText)
        {
            List<AlertDialog> open;
            lock (AlertDialog.Shown) open = AlertDialog.Shown.Where(d => d.IsShowing).Reverse().ToList();
            foreach (var d in open)
                foreach (var which in new[] { -1, -2, -3 })
                    if (d.GetButton(which) is Button b && string.Equals(b.Text, buttonText, StringComparison.OrdinalIgnoreCase))
                    {
                        d.Click((DialogButtonType)which);
                        Idle();
                        return;
                    }
            throw new ArgumentException("no open dialog with a button " + buttonText);
        }

        public void Back() { ActivityManager.Top.PressBack(); Idle(); }

        /// <summary>Plugs the simulated instrument in over USB (a CDC device, as an EmStat Pico enumerates).</summary>
        public void PlugUsb() { UsbDevices.Attach(UsbKind.Cdc, 0x300A, 0x0001, "EmStat Pico", "SIM-0001", Pipe(), permissionGranted: true); Idle(); }

        public void UnplugUsb() { UsbDevices.DetachAll(); Idle(); }

        /// <summary>Puts the simulated instrument in Bluetooth range, paired.</summary>
        public void AddBluetooth() => BluetoothDevices.Add("PS-SIM", "00:06:66:AB:CD:EF", Pipe());

        Stream Pipe() => DuplexPipe.Serve(Instrument.Write, Instrument.Read);

        /// <summary>What the app showed (toasts, dialogs, outside intents) since the last call.</summary>
        public List<string> NewShown()
        {
            lock (Android.StandIn.Host.Shown)
            {
                var r = Android.StandIn.Host.Shown.Skip(shownSeen).ToList();
                shownSeen = Android.StandIn.Host.Shown.Count;
                return r;
            }
        }

        /// <summary>The visible screen: the top activity, its visible views with text, the menu, and new toasts/dialogs.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            var top = Top;
            sb.AppendLine("== " + top?.GetType().Name + (top is TabActivity t ? " [" + t.TabHost.CurrentTabTag + "]" : ""));
            if (top?.ContentRoot != null) MainThread.Invoke(() => Describe(top.ContentRoot, sb));
            foreach (var line in NewShown()) sb.AppendLine(line);
            lock (AlertDialog.Shown)
                foreach (var d in AlertDialog.Shown.Where(d => d.IsShowing))
                    sb.AppendLine("open dialog: " + d.Title + " " + string.Join(" ", new[] { -1, -2, -3 }.Select(w => d.GetButton(w)?.Text).Where(t => t != null).Select(t => "[" + t + "]")));
            return sb.ToString();
        }

        static void Describe(View v, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible) return;
            string text = v switch
            {
                CompoundButton c => c.Text + (c.Checked ? " [x]" : " [ ]"),
                TextView t => t.Text,
                Android.Webkit.WebView w => w.Url,
                Spinner s => s.SelectedItem?.ToString(),
                _ => null,
            };
            var name = v.Id > 0 ? AppResources.NameOf("Id", v.Id) : null;
            if (!string.IsNullOrEmpty(text) || (name != null && v is not ViewGroup))
                sb.AppendLine($"  {name ?? v.GetType().Name}: {text}");
            if (v is ListView l && l.Adapter != null)
                for (int i = 0; i < l.Adapter.Count; i++)
                {
                    var row = new StringBuilder();
                    Describe(l.Adapter.GetView(i, null, l), row);
                    sb.AppendLine($"  {name}[{i}] {string.Join(" | ", row.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))}");
                }
            if (v is ViewGroup g) foreach (var c in g.Children) Describe(c, sb);
        }

        public void Dispose()
        {
            UsbDevices.DetachAll();
            foreach (var d in BluetoothDevices.InRange) BluetoothDevices.Remove(d.Address);
            Android.StandIn.Host.Restart();
            lock (AlertDialog.Shown) AlertDialog.Shown.Clear();
        }
    }
}
