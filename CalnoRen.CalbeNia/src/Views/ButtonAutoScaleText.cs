using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace CalnoRen.CalbeNia.Views {
    ///<summary>
    /// Button with automatically scaling text.
    /// </summary>
    public class ButtonAutoScaleText : Button {
        private Paint myTestPaint;
        private float myTargetTextSize;
        private float minTextSize;


        public ButtonAutoScaleText(Context context,  IAttributeSet attrs, int defStyle) :base(context, attrs, defStyle) {
            myTestPaint = new Paint();
            var set = context.ObtainStyledAttributes(attrs, Resource.Styleable.AutoScaleTextView, defStyle, 0);
            // The minimum defaults to 10 when the attribute is absent.
            minTextSize = set.GetDimension(Resource.Styleable.AutoScaleTextView_minTextSize, 10);
            set.Recycle();

            // This is the upper bound of the search: the size set from the layout.
            myTargetTextSize = TextSize;
            TextChanged += TextViewAutoScaleText_TextChanged;
        }

        /// <summary>
        // Set the minimum text size for this text view
        /// </summary>
        /// <param name="minTextSize">Minimum text size.</param>
        public void SetMinTextSize(float minTextSize) {
            this.minTextSize = minTextSize;
        }

        /// <summary>
        /// Bisection between minTextSize (fits) and myTargetTextSize (too big). For example, 10 and
        /// 30 test 20; if 20 fits, the range becomes 20 to 30, and the loop stops when the range is
        /// 0.5 or less. The bounds are kept in locals, so each call starts from the full range.
        /// </summary>
        private void AutoScaleText(string text, int width) {
            if (width <= 0 || text == null || text.Length == 0) {
                return;
            }

            float widthContent = width - PaddingLeft - PaddingRight;
            myTestPaint.Set(Paint);
            float hiSize = myTargetTextSize;
            float loSize = minTextSize;

            while ((hiSize - loSize) > 0.5) {
                float testTextSize = (hiSize + loSize) / 2;
                myTestPaint.TextSize = testTextSize;
                if (myTestPaint.MeasureText(text) >= widthContent) {
                    hiSize = testTextSize;  // text too big
                }
                else loSize = testTextSize;  // text fits, try a bigger size
            }

            // The measured sizes are in pixels and are applied as px.
            SetTextSize(ComplexUnitType.Px, loSize);
        }

        /// <summary>
        /// Only a width change triggers rescaling; height changes are ignored.
        /// </summary>
        protected override void OnSizeChanged(int width, int height, int oldwidth, int oldheight) {
            if (width != oldwidth) {
                AutoScaleText(Text.ToString(), width);
            }
        }

        private void TextViewAutoScaleText_TextChanged(object sender, Android.Text.TextChangedEventArgs e) {
            AutoScaleText(Text.ToString(), Width);
        }

    }
}
