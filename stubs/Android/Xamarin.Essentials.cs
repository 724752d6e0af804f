// Stand-in for the Android part of Xamarin.Essentials (Platform): the served package is a reference
// assembly whose platform calls throw and that has no Platform class; PSTouch calls only Platform.
namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        public static Android.Content.Context AppContext => Android.App.Application.Context;
        public static Android.App.Activity CurrentActivity => Android.App.ActivityManager.Top;
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }
}
