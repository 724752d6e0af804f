/*
 * Shows a local help page, whose path comes from AppSession.HelpFileToLoad, in a WebView with
 * JavaScript, file access from file URLs and built-in zoom turned on. The nested client keeps
 * every followed link inside the same WebView.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace com.calnoren.pstouch
{
    [Activity(Label = "", MainLauncher = false, Icon = "@drawable/ic_launcher"
    , Theme = "@style/AppThemePhone", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class HelpViewerActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
                        
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.HelpViewer);

            WebView wv_help = (WebView)FindViewById(Resource.Id.wv_settings_help);
            wv_help.LoadUrl("file://" + AppSession.HelpFileToLoad);
            wv_help.Settings.AllowFileAccessFromFileURLs = true;
            wv_help.Settings.JavaScriptEnabled = true;
            wv_help.Settings.BuiltInZoomControls = true;

            wv_help.SetWebViewClient(new MyWebViewClient());

        }
        
        
        private class MyWebViewClient : WebViewClient
        {
            /// <summary>
            /// Loads each followed link in this view and returns true to mark it handled, so links
            /// open here rather than in another app.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                view.LoadUrl(url);
                return true;
            }
        }
    }
}
