using Android.App;

namespace CalnoRen.CalbeNia.Utils
{
    /// <summary>
    /// Sets up the platform services the shared code reaches through Xamarin.Essentials (current
    /// activity, app context) once the main activity exists.
    /// </summary>
    public static class CoreDependencies
    {
        public static void Init(Activity activity)
        {
            Xamarin.Essentials.Platform.Init(activity, null);
        }
    }
}
