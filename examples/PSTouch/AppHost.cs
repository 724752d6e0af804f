// The Android system's part for the PSTouch app: starts MainActivity as the launcher does, delivers
// taps, typed text, menu items and list picks to the activity on top and files another app hands over,
// plugs the simulated instrument (stubs/Instrument) in over USB or Bluetooth, and prints the visible
// screen (a plot as what its last frame shows).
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
using AndroidX.RecyclerView.Widget;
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
        public View Find(string id) => ById(id) ?? throw new ArgumentException("no view " + id + " on the screen");

        View ById(string id) => Find(v => Named(v, id));

        /// <summary>Whether v has the Resource.Id name id.</summary>
        static bool Named(View v, string id) => v.Id > 0 && AppResources.NameOf("Id", v.Id) == id;

        View Find(Func<View, bool> match)
        {
            foreach (var shownOnly in new[] { true, false })
                foreach (var a in ActivityManager.Stack.Reverse())
                {
                    var v = a.ContentRoot == null ? null : FindIn(a.ContentRoot, match, shownOnly);
                    if (v != null) return v;
                }
            return null;
        }

        static View FindIn(View v, Func<View, bool> match, bool shownOnly)
        {
            if (shownOnly && v.Visibility == ViewStates.Gone) return null;
            if (match(v)) return v;
            if (v is ViewGroup g) foreach (var c in g.Children) { var f = FindIn(c, match, shownOnly); if (f != null) return f; }
            return null;
        }

        /// <summary>The input of the row whose label reads label (the method editor's generated rows have no ids): the
        /// labelled view when it is a T itself (a check box), else the first T in the label's row.</summary>
        public T FindInput<T>(string label) where T : View
        {
            var shown = Find(v => v is TextView t && t is not EditText && t.Text == label)
                ?? throw new ArgumentException("no view or label " + label + " on the screen");
            if (shown is T input) return input;
            var row = shown.Parent as ViewGroup;
            while (row?.ChildCount == 1) row = row.Parent as ViewGroup;
            return (row == null ? null : FindIn(row, v => v is T, true) as T) ?? throw new ArgumentException("no input in the row " + label);
        }

        /// <summary>Taps the view named idOrLabel, else the button or check box of the row labelled so.</summary>
        public void Tap(string idOrLabel) { var v = ById(idOrLabel) ?? FindInput<Button>(idOrLabel); MainThread.Invoke(() => v.Tap()); Idle(); }

        /// <summary>Types into the field named idOrLabel, else into the field of the row labelled so.</summary>
        public void Type(string idOrLabel, string text) { var v = (EditText)ById(idOrLabel) ?? FindInput<EditText>(idOrLabel); MainThread.Invoke(() => v.Type(text)); Idle(); }

        /// <summary>Another app hands the app a file (a view intent): Android delivers it to the running MainActivity (single task).</summary>
        public void Open(string path)
        {
            Main.DeliverNewIntent(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(path))));
            Idle();
        }

        /// <summary>Taps row n of the list (or picks item n of the spinner) named id, else picks item n of the spinner of the row labelled so.</summary>
        public void Row(string idOrLabel, int n)
        {
            var v = ById(idOrLabel) ?? FindInput<Spinner>(idOrLabel);
            MainThread.Invoke(() =>
            {
                if (v is Spinner s)
                {
                    // a user can pick only an item the spinner shows
                    if (n < 0 || n >= s.Count) throw new ArgumentException("no item " + n + " in " + idOrLabel);
                    s.Pick(n);
                }
                else if (v is ListView l) l.PerformItemClick(l.Adapter.GetView(n, null, l), n, n);
            });
            Idle();
        }

        /// <summary>Presses the nth shown view named id (from 0), drags its row of a list to position m and lets go.</summary>
        public void Drag(string id, int n, int m)
        {
            var (v, list) = RowView(id, n);
            MainThread.Invoke(() =>
            {
                if (m < 0 || m >= list.GetAdapter().ItemCount) throw new ArgumentException("no position " + m + " in the list of " + id);
                v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 1, 1));
                list.TouchHelper.MoveTo(m);
                list.TouchHelper.Release();
            });
            Idle();
        }

        /// <summary>Swipes away the row of a list that holds the nth shown view named id (from 0).</summary>
        public void Swipe(string id, int n) { var (v, list) = RowView(id, n); MainThread.Invoke(() => list.TouchHelper.Swipe(v)); Idle(); }

        /// <summary>The nth shown view named id and the list with a touch helper whose row holds it.</summary>
        (View, RecyclerView) RowView(string id, int n)
        {
            var shown = new List<View>();
            FindIn(Top.ContentRoot, v => { if (Named(v, id)) shown.Add(v); return false; }, true);
            if (n < 0 || n >= shown.Count) throw new ArgumentException("no view " + id + " " + n + " on the screen");
            for (var p = shown[n].Parent; p is View pv; p = pv.Parent)
                if (p is RecyclerView { TouchHelper: not null } list) return (shown[n], list);
            throw new ArgumentException("no list with a touch helper holds " + id + " " + n);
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
                TextureView p => Frame(p),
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

        /// <summary>What a plot's last frame shows: its texts (a run of the same text once, with its count), then, by kind
        /// and colour, how many shapes and where (pixels).</summary>
        static string Frame(TextureView plot)
        {
            var drawn = plot.ScreenBitmap?.Drawn.ToArray();
            if (drawn == null) return null;
            var shapes = drawn.Where(d => d.Kind != "text" && d.Coords.Length > 1).GroupBy(d => (d.Kind, d.Color.ToArgb())).Select(g =>
            {
                var xs = g.SelectMany(d => d.Coords.Where((_, i) => i % 2 == 0 && i + 1 < d.Coords.Length)).ToList();
                var ys = g.SelectMany(d => d.Coords.Where((_, i) => i % 2 == 1)).ToList();
                return $"{g.Count()} {g.Key.Kind} #{g.Key.Item2:x8} ({xs.Min():0},{ys.Min():0})-({xs.Max():0},{ys.Max():0})";
            });
            var texts = new List<(string text, int n)>();
            foreach (var d in drawn.Where(d => d.Kind == "text"))
                if (texts.Count > 0 && texts[^1].text == d.Text) texts[^1] = (d.Text, texts[^1].n + 1);
                else texts.Add((d.Text, 1));
            return string.Join(" | ", texts.Select(t => t.n > 1 ? t.text + " x" + t.n : t.text).Concat(shapes));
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
