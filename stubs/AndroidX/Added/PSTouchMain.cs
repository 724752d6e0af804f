// Stand-in for AndroidX.Fragment's handling of fragments a layout declares (PSTouch's folder picker):
// SetContentView places them as the inflater would, and they are resumed with their activity.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace AndroidX.Fragment.App
{
    public partial class FragmentActivity
    {
        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            foreach (var (id, className) in AppResources.FragmentsOf(layoutResID))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
                    ?? throw new InvalidOperationException("no fragment class " + className);
                var f = (Fragment)Activator.CreateInstance(type, true);
                SupportFragmentManager.PlaceFromLayout(id, f);
                if (f.View != null) { f.View.Id = id; ContentRoot.AddView(f.View); }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.ResumeAll();
        }
    }

    public partial class FragmentManager
    {
        internal void ResumeAll() { foreach (var f in byId.Values.ToList()) f.OnResume(); }
    }
}
