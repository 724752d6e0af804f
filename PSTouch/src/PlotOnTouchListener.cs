using Android.App;
using CalnoRen.CalbeNia.Plot;

namespace CalnoRen.Android1.Core.Plot.UIAdapters
{
    /// <summary>
    /// The touch listener the plot screen sets on its curves plot: touches go to the plot control
    /// it was initialised with (see PlotOnTouchListenerBase).
    /// </summary>
    public class PlotOnTouchListener : PlotOnTouchListenerBase
    {
        public PlotOnTouchListener(Activity activity) : base(activity) { }
    }
}
