using Android.App;
using Android.Views;

namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// The touch listener set on a plot control: it hands each touch to the control it was
    /// initialised with (which turns it into plot mouse events). Apps derive from it to see the
    /// touches first.
    /// </summary>
    public class PlotOnTouchListenerBase : Java.Lang.Object, View.IOnTouchListener
    {
        protected Activity Activity;
        protected IPlotOnTouchListener PlotUIControl;

        public PlotOnTouchListenerBase(Activity activity)
        {
            this.Activity = activity;
        }

        public virtual void Init(IPlotOnTouchListener plotUIControl)
        {
            this.PlotUIControl = plotUIControl;
        }

        /// <summary>Touches before the control has its surface are not handled.</summary>
        public virtual bool OnTouch(View v, MotionEvent e)
        {
            if (this.PlotUIControl == null || !this.PlotUIControl.IsSurfaceTextureAvailable)
                return false;
            return this.PlotUIControl.OnTouch(v, e);
        }
    }
}
