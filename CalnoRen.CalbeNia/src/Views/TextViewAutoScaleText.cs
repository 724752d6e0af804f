using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace CalnoRen.CalbeNia.Views
{
    ///<summary>
    /// Viewgroup for a text view that is automatically scaled based on the defined minimal size
    /// </summary> 
    public class TextViewAutoScaleText : Android.Widget.TextView
    {
        private Paint myTestPaint;
        private float myTargetTextSize;
        private float minTextSize;

        public TextViewAutoScaleText(Context context, IAttributeSet attrs, int defStyle) : 
            base(context, attrs, defStyle)
        {
            myTestPaint = new Paint();
            var set = context.ObtainStyledAttributes(attrs, Resource.Styleable.AutoScaleTextView, defStyle, 0);
            minTextSize = set.GetDimension(Resource.Styleable.AutoScaleTextView_minTextSize, 10);
            set.Recycle();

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

        private void AutoScaleText(string text, int width)
        {
            if (width <= 0 || text == null || text.Length == 0)
            {
                return;
            }

            var widthContent = width - this.PaddingLeft - this.PaddingRight;
            myTestPaint.Set(this.Paint);
            float hiSize = myTargetTextSize;
            float loSize = minTextSize;

            while ((hiSize - loSize) > 0.5)
            {
                float testTextSize = (hiSize + loSize) / 2;
                myTestPaint.TextSize = testTextSize;
                if (myTestPaint.MeasureText(text) >= widthContent)
				{
					hiSize = testTextSize;  // text too big
				}
				else loSize = testTextSize;  // text fits, try a bigger size
            }

            // The pixel-based result is applied as px.
            this.SetTextSize(ComplexUnitType.Px, loSize);
        }

        /// <summary>
        /// Rescales only when the width changes.
        /// </summary>
        protected override void OnSizeChanged(int width, int height, int oldwidth, int oldheight)
        {
            if (width != oldwidth)
            {
                AutoScaleText(this.Text.ToString(), width);
            }
        }

        void TextViewAutoScaleText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            AutoScaleText(this.Text.ToString(), this.Width);
        }

    }
}
