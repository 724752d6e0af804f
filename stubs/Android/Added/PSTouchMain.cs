// Stand-in for the Mono.Android members PSTouch's main screen, file/folder pickers and help (001-A)
// call: media player, web view, share provider, shape drawable shader, PointF, saved view state,
// JavaCast. Views keep their state; nothing is rendered or played.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    /// <summary>A sound player: keeps the source it was given; the stand-in plays nothing.</summary>
    public partial class MediaPlayer : Java.Lang.Object
    {
        public bool IsPlaying { get; private set; }
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();
        public void Start() => IsPlaying = true;
        public void Stop() => IsPlaying = false;
        public void Release() => IsPlaying = false;
    }
}

namespace Android.Webkit
{
    public partial class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    /// <summary>Shows a page: keeps the url loaded (a host prints it as the view's text).</summary>
    public partial class WebView : Android.Views.View
    {
        WebViewClient client;
        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public WebSettings Settings { get; } = new WebSettings();
        public void SetWebViewClient(WebViewClient c) => client = c;
        public void LoadUrl(string url)
        {
            Url = url;
        }
        /// <summary>Host: the user follows a link on the page.</summary>
        public void FollowLink(string url)
        {
            if (client == null || !client.ShouldOverrideUrlLoading(this, url)) Url = url;
        }
    }
}

namespace Android.Webkit
{
    public partial class WebSettings : Java.Lang.Object
    {
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
    }
}

namespace Android.Widget
{
    public partial class ShareActionProvider : Java.Lang.Object
    {
        public Intent ShareIntent { get; private set; }
        public void SetShareIntent(Intent intent) => ShareIntent = intent;
    }
}

namespace Android.Graphics.Drawables
{
    public partial class ShapeDrawable : Drawable
    {
        public abstract partial class ShaderFactory : Java.Lang.Object
        {
            public abstract Android.Graphics.Shader Resize(int width, int height);
        }
    }
}

namespace Android.Views
{
    public partial class View
    {
        protected virtual Android.Content.IParcelable OnSaveInstanceState() => null;
        protected virtual void OnRestoreInstanceState(Android.Content.IParcelable state) { }
    }
}

namespace Android.OS
{
    public sealed partial class Bundle : Android.Content.IParcelable { }
}

namespace Android.Graphics
{
    public partial class PointF : Java.Lang.Object
    {
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }
}

namespace Android.Runtime
{
    public static partial class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}

namespace Java.IO
{
    /// <summary>java.io.BufferedInputStream over a stream: Read gives -1 at the end, as Java's does.</summary>
    public partial class BufferedInputStream : Java.Lang.Object
    {
        readonly System.IO.Stream inner;
        public BufferedInputStream(System.IO.Stream input, int size) { inner = new System.IO.BufferedStream(input, size); }
        public int Read(byte[] buffer, int offset, int length) { var n = inner.Read(buffer, offset, length); return n == 0 && length > 0 ? -1 : n; }
        public void Close() => inner.Dispose();
    }
}

namespace Java.Util.Zip
{
    public partial class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>java.util.zip.ZipOutputStream, written with System.IO.Compression.</summary>
    public partial class ZipOutputStream : Java.Lang.Object
    {
        readonly System.IO.Compression.ZipArchive archive;
        System.IO.Stream current;
        public ZipOutputStream(System.IO.Stream output) { archive = new System.IO.Compression.ZipArchive(output, System.IO.Compression.ZipArchiveMode.Create); }
        public void PutNextEntry(ZipEntry entry) { current?.Dispose(); current = archive.CreateEntry(entry.Name).Open(); }
        public void Write(byte[] buffer, int offset, int count) => current.Write(buffer, offset, count);
        public void Close() { current?.Dispose(); current = null; archive.Dispose(); }
    }
}

namespace Android.Content
{
    public static partial class PSTouchContextExtensions
    {
        /// <summary>The inflater of the context (an activity's own, else one for the context).</summary>
        public static Android.Views.LayoutInflater GetLayoutInflater(this Context context)
            => context is Android.App.Activity a ? a.LayoutInflater : Android.Views.LayoutInflater.From(context);
    }
}
