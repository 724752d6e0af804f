// Stand-in for AndroidX.Fragment (Fragment, ListFragment, FragmentActivity), AndroidX.Core
// (ActivityCompat, ContextCompat, FileProvider) and AndroidX.AppCompat: on the Mono.Android stand-in.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.Fragment.App
{
    public partial class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public int Id { get; internal set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }
        public Android.Content.Res.Resources Resources => Activity.Resources;
        public string GetString(int resId) => Activity.GetString(resId);
    }

    public partial class ListFragment : Fragment
    {
        ListView list;
        public ListView ListView => list ??= new ListView(Activity);
        public IListAdapter ListAdapter { get => ListView.Adapter; set => ListView.Adapter = value; }
        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView.ItemClick += (s, e) => OnListItemClick(ListView, e.View, e.Position, e.Id);
            return ListView;
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly Dictionary<int, Fragment> byId = new Dictionary<int, Fragment>();
        internal FragmentManager(FragmentActivity a) { activity = a; }
        /// <summary>Host: places a fragment the activity's layout declares at this id (no layout XML is inflated here).</summary>
        public void PlaceFromLayout(int containerId, Fragment f)
        {
            f.Activity = activity; f.Id = containerId; byId[containerId] = f;
            f.OnCreate(null);
            // Both the container and the saved state are passed as null. The real manager passes
            // the parent view group the fragment is placed in, and any restored state.
            f.View = f.OnCreateView(activity.LayoutInflater, null, null);
            if (f.View != null) f.OnViewCreated(f.View, null);
            f.OnActivityCreated(null);
        }
        public Fragment FindFragmentById(int id) => byId.TryGetValue(id, out var f) ? f : null;
    }

    public partial class FragmentActivity : Activity
    {
        FragmentManager fm;
        public FragmentManager SupportFragmentManager => fm ??= new FragmentManager(this);
    }
}

namespace AndroidX.Core.App
{
    public static partial class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
        /// <summary>
        /// Always false here. The real ActivityCompat asks the platform, which can answer true once
        /// the user has denied the permission.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }
}

namespace AndroidX.Core.Content
{
    public partial class FileProvider : Java.Lang.Object
    {
        /// <summary>A content:// uri naming the file (the stand-in's content resolver opens it by path).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
            => Android.Net.Uri.FromFile(file);
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
}
