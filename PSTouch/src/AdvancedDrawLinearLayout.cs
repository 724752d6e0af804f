using Android.Content;
using Android.Util;
using Android.Widget;

namespace CalnoRen.CalbeNia.AdvancedDraw
{
    /// <summary>
    /// The LinearLayout of the analysis screen that holds one calibration plot (the plot
    /// generator puts its drawing control inside it).
    /// </summary>
    public class AdvancedDrawLinearLayout : LinearLayout
    {
        public AdvancedDrawLinearLayout(Context context) : base(context) { }
        public AdvancedDrawLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
