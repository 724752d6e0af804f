// Stand-in for Mono.Android's Android.App: Application, Activity (lifecycle, content views found or
// made by id and laid out over the screen once shown, intents and results, menus, RunOnUiThread),
// PendingIntent, dialogs (recorded in Host.Shown so a host can print them).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public bool HardwareAccelerated { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed partial class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed partial class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public partial class Application : ContextWrapper
    {
        static Context context;

        /// <summary>The app's context (one Application object per process).</summary>
        public static Context Context
        {
            get => context ??= new Application();
            set => context = value;
        }

        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnCreate() { }
    }

    public sealed partial class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// The request code passed to GetBroadcast is dropped, so two calls with the same intent
        /// still give separate objects, and NoCreate does not return null as it does on Android
        /// when no matching pending intent exists.
        /// </summary>
        PendingIntent(Context context, Intent intent, PendingIntentFlags flags) { Context = context; Intent = intent; Flags = flags; }
        internal Context Context { get; }
        internal Intent Intent { get; }
        internal PendingIntentFlags Flags { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent, flags);

        /// <summary>Sends the broadcast with the extras the system adds (fill-in).</summary>
        public void Send(Context context, Result code, Intent fillIn)
        {
            var i = new Intent(Intent);
            if (fillIn?.Extras != null) i.PutExtras(fillIn.Extras);
            Host.SendBroadcast(i);
        }
    }

    /// <summary>Starts activities as the system would: makes the activity of the intent's component and runs its lifecycle.</summary>
    public static partial class ActivityManager
    {
        static readonly List<Activity> stack = new List<Activity>();

        /// <summary>The activities alive, bottom to top.</summary>
        public static IReadOnlyList<Activity> Stack { get { lock (stack) return stack.ToList(); } }
        public static Activity Top { get { lock (stack) return stack.LastOrDefault(); } }

        /// <summary>Raised (on the main thread) when an activity is started with an intent the stand-in has no component for.</summary>
        public static event Action<Intent, int> ExternalIntent;

        /// <summary>Starts the activity class t (as a launcher would) and runs OnCreate/OnStart/OnResume on the main thread.</summary>
        public static T Launch<T>(Intent intent = null) where T : Activity
            => (T)MainThread.Invoke(() => Create(typeof(T), intent ?? new Intent(Intent.ActionMain), null, -1));

        /// <summary>
        /// Unlike Android's ActivityManager, a system service with no way to start activities, this
        /// stub keeps a static stack of activities and runs their lifecycle itself.
        /// </summary>
        internal static void Start(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            MainThread.Post(() =>
            {
                var type = intent.Component?.Type;
                if (type == null || !typeof(Activity).IsAssignableFrom(type))
                {
                    Host.Show("intent: " + (intent.Action ?? intent.Component?.ClassName) + (intent.Type != null ? " " + intent.Type : ""));
                    ExternalIntent?.Invoke(intent, requestCode);
                    return;
                }
                Create(type, intent, caller, requestCode);
            });
        }

        static Activity Create(Type type, Intent intent, Activity caller, int requestCode)
        {
            var top = Top;
            var a = (Activity)Activator.CreateInstance(type);
            a.Intent = intent;
            a.caller = caller;
            a.requestCode = requestCode;
            lock (stack) stack.Add(a);
            top?.PerformPause();
            a.PerformCreate(null);
            a.PerformStart();
            a.PerformResume();
            top?.PerformStop();
            return a;
        }

        /// <summary>
        /// The order here differs from Android: Android delivers OnActivityResult and resumes the
        /// activity below before it stops and destroys the finished one, but this stub stops and
        /// destroys the finished activity first.
        /// </summary>
        internal static void Finished(Activity a)
        {
            bool wasTop;
            lock (stack) { wasTop = stack.LastOrDefault() == a; stack.Remove(a); }
            a.PerformPause();
            a.PerformStop();
            a.PerformDestroy();
            if (a.caller != null && a.requestCode >= 0)
                a.caller.PerformActivityResult(a.requestCode, a.resultCode, a.resultData);
            if (wasTop && Top is Activity below && below.State != Activity.LifeState.Resumed)
            {
                below.PerformRestartIfStopped();
                below.PerformResume();
            }
        }

        /// <summary>Forgets all activities (a new process).</summary>
        public static void Reset() { lock (stack) stack.Clear(); }
    }

    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public partial class Activity : ContextWrapper
    {
        public enum LifeState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal Activity caller;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        ViewGroup content;
        IMenu optionsMenu;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public LifeState State { get; private set; }
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => State == LifeState.Destroyed;
        public Application Application => Android.App.Application.Context as Application;
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public Window Window => window ??= new Window(this);
        Window window;
        public virtual string Title { get; set; }
        public ActionBar ActionBar => actionBar ??= new ActionBar();
        ActionBar actionBar;

        /// <summary>The root of the content view (null before SetContentView).</summary>
        public ViewGroup ContentRoot => content;
        /// <summary>The layout id given to SetContentView.</summary>
        public int ContentLayoutId { get; private set; }
        /// <summary>The options menu, once made.</summary>
        public IMenu OptionsMenu => optionsMenu;

        // lifecycle entry points used by the stand-in's ActivityManager and a host
        internal void PerformCreate(Bundle b) { OnCreate(b); State = LifeState.Created; }
        internal void PerformStart() { OnStart(); State = LifeState.Started; }
        internal void PerformRestartIfStopped() { if (State == LifeState.Stopped) { OnRestart(); PerformStart(); } }
        internal void PerformResume() { OnResume(); State = LifeState.Resumed; OnPostResume(); MainThread.Post(LayOutContent); }

        /// <summary>The window's layout pass once the content is shown: the content fills the screen.</summary>
        void LayOutContent()
        {
            if (content == null || State != LifeState.Resumed) return;
            var screen = Resources.DisplayMetrics;
            content.Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
        }

        internal void PerformPause() { if (State == LifeState.Resumed) { OnPause(); State = LifeState.Paused; } }
        internal void PerformStop() { if (State == LifeState.Paused || State == LifeState.Started) { OnStop(); State = LifeState.Stopped; } }
        internal void PerformDestroy() { if (State != LifeState.Destroyed) { OnDestroy(); State = LifeState.Destroyed; } }
        internal void PerformActivityResult(int request, Result result, Intent data) => OnActivityResult(request, result, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Host: delivers a new intent (as for singleTop).</summary>
        public void DeliverNewIntent(Intent intent) => MainThread.Invoke(() => OnNewIntent(intent));

        /// <summary>Host: builds the options menu (once) and returns it.</summary>
        public IMenu BuildOptionsMenu()
        {
            return MainThread.Invoke(() =>
            {
                if (optionsMenu == null) { optionsMenu = new Menu(this); OnCreateOptionsMenu(optionsMenu); }
                OnPrepareOptionsMenu(optionsMenu);
                return optionsMenu;
            });
        }

        /// <summary>Host: selects the menu item with this id.</summary>
        public bool SelectMenuItem(int itemId)
        {
            var menu = BuildOptionsMenu();
            return MainThread.Invoke(() =>
            {
                var item = menu.FindItem(itemId) ?? new MenuItem(menu as Menu, 0, itemId, 0, "");
                return OnOptionsItemSelected(item);
            });
        }

        /// <summary>Host: the back key.</summary>
        public void PressBack() => MainThread.Invoke(OnBackPressed);

        public virtual void SetContentView(int layoutResID)
        {
            ContentLayoutId = layoutResID;
            content = new FrameLayout(this) { LayoutResourceId = layoutResID };
            AppResources.InflateLayout(content, layoutResID);
        }

        public virtual void SetContentView(View view)
        {
            content = view as ViewGroup ?? new FrameLayout(this);
            if (!(view is ViewGroup)) content.AddView(view);
        }

        public View FindViewById(int id) => FindViewById<View>(id);

        /// <summary>The view with this id in the content; made (type T) on first use, as the layout would hold it.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            if (content == null) SetContentView(0);
            return content.FindOrMake<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            if (MainThread.IsMainThread) action();
            else MainThread.Post(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

        public override void StartActivity(Intent intent) => ActivityManager.Start(this, intent, -1);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityManager.Start(this, intent, requestCode);
        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void SetResult(Result resultCode) { this.resultCode = resultCode; }
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            MainThread.Post(() => ActivityManager.Finished(this));
        }

        public void InvalidateOptionsMenu() { if (optionsMenu != null) RunOnUiThread(() => OnPrepareOptionsMenu(optionsMenu)); }
        /// <summary>
        /// Android shows a prompt and the user may deny; this stub grants every permission in a
        /// posted callback, and ShouldShowRequestPermissionRationale is always false.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
            => MainThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Android.Content.PM.Permission.Granted).ToArray()));
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
    }

    public partial class TabActivity : Activity
    {
        public TabActivity() { }
        public TabHost TabHost => tabHost ??= FindViewById<TabHost>(global::Android.Resource.Id.TabHost);
        TabHost tabHost;
    }

    public partial class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public bool IsShowing { get; private set; } = true;
        public void Hide() => IsShowing = false;
        public void Show() => IsShowing = true;
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity a) { }
    }

    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public virtual void Show() { IsShowing = true; Host.Show("dialog: " + Describe()); }
        public virtual void Dismiss() { if (!IsShowing) return; IsShowing = false; DismissEvent?.Invoke(this, EventArgs.Empty); }
        public virtual void Cancel() { CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }
        /// <summary>
        /// Both setters have empty bodies, so a dialog stays cancelable however they are called,
        /// unlike Android, where they control cancelling by back key or outside touch.
        /// </summary>
        public void SetCancelable(bool flag) { }
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public virtual void SetTitle(string title) => Title = title;
        public string Title { get; protected set; }
        protected virtual string Describe() => Title ?? "";
        public Window Window => window ??= new Window(Context as Activity);
        Window window;
    }

    /// <summary>An AlertDialog: title, message, buttons and list items; a host presses a button with Click.</summary>
    public partial class AlertDialog : Dialog
    {
        internal string message;
        internal readonly Dictionary<DialogButtonType, (string text, EventHandler<DialogClickEventArgs> handler)> buttons
            = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();
        internal string[] items;
        internal EventHandler<DialogClickEventArgs> itemsHandler;
        internal View view;

        protected AlertDialog(Context context) : base(context) { }

        /// <summary>All dialogs shown, newest last.</summary>
        public static readonly List<AlertDialog> Shown = new List<AlertDialog>();

        public string Message => message;
        public IReadOnlyList<string> Items => items;
        public View View => view;
        public void SetMessage(string m) => message = m;
        public void SetView(View v) => view = v;

        public override void Show()
        {
            lock (Shown) Shown.Add(this);
            base.Show();
        }

        protected override string Describe()
            => string.Join(" | ", new[] { Title, message }.Where(s => !string.IsNullOrEmpty(s))
                .Concat(items ?? Array.Empty<string>())
                .Concat(buttons.OrderBy(b => b.Key).Select(b => "[" + b.Value.text + "]")));

        /// <summary>
        /// Each call makes a new Button whose click presses the dialog button, whereas Android
        /// hands back the dialog's own button view.
        /// </summary>
        public Button GetButton(int whichButton)
        {
            if (!buttons.TryGetValue((DialogButtonType)whichButton, out var b)) return null;
            var btn = new Button(Context) { Text = b.text };
            btn.Click += (s, e) => Click((DialogButtonType)whichButton);
            return btn;
        }

        /// <summary>Host: presses a button (positive, negative, neutral).</summary>
        public void Click(DialogButtonType which)
        {
            MainThread.Invoke(() =>
            {
                if (buttons.TryGetValue(which, out var b)) b.handler?.Invoke(this, new DialogClickEventArgs((int)which));
                Dismiss();
            });
        }

        /// <summary>Host: picks list item index.</summary>
        public void ClickItem(int index)
        {
            MainThread.Invoke(() => { itemsHandler?.Invoke(this, new DialogClickEventArgs(index)); Dismiss(); });
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            /// <summary>
            /// The theme id is ignored, and SetIcon below ignores its icon.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetTitle(int titleId) { d.Title = d.Context.GetString(titleId); return this; }
            public Builder SetMessage(string message) { d.message = message; return this; }
            public Builder SetMessage(int messageId) { d.message = d.Context.GetString(messageId); return this; }
            public Builder SetView(View view) { d.view = view; return this; }
            public Builder SetView(int layoutResId) { d.view = new FrameLayout(d.Context) { LayoutResourceId = layoutResId }; return this; }
            public Builder SetCancelable(bool cancelable) { d.SetCancelable(cancelable); return this; }
            public Builder SetIcon(int iconId) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.buttons[DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(d.Context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.buttons[DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(d.Context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { d.buttons[DialogButtonType.Neutral] = (text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(d.Context.GetString(textId), handler);
            /// <summary>
            /// Android's Create makes a new dialog on each call; this stub always hands back the
            /// one dialog the builder was made with.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
}
