/*
 * Arranges child views left to right and wraps them into rows whenever the next one would pass the
 * available width. The constructor turns the ChildAlignment, ColumnPadding and RowPadding
 * attributes into an alignment mode and the pixel gaps PAD_H and PAD_V, which are the only state
 * kept between passes. OnMeasure groups visible children into RowData rows to work out the view's
 * size. OnLayout repeats the same grouping against the final width, then places each row at its
 * aligned start and stacks the rows downward. Both passes read the children's measured sizes, so
 * OnLayout depends on OnMeasure having run.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Util;
using Android.Graphics;

namespace com.calnoren.pstouch
{
    public class FlowLayout : ViewGroup
    {
        /// <summary>
        /// Returning false lets children show their pressed state at once, rather than after the
        /// delay Android applies inside scrolling containers.
        /// </summary>
        public override bool ShouldDelayChildPressedState() { return false; }

        private enum enumChildAlignment { None, Left, Center, Right, StretchToFit };

        private enumChildAlignment ChildAlignment;
        /// <summary>
        /// PAD_H is the pixel gap after each view in a row except the last. PAD_V is the gap below
        /// each row except the last.
        /// </summary>
        private int PAD_H = 1;        // Default Horizontal Padding
        private int PAD_V = 1;        // Default Vertical Padding

        /// <summary>
        /// Code-only construction keeps left alignment and the 1-pixel gaps from the field
        /// initialisers.
        /// </summary>
        public FlowLayout(Context context) : base(context) { ChildAlignment = enumChildAlignment.Left; }

        public FlowLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The TypedArray is recycled at the end of this constructor, after all three
            // attributes are read.
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.FlowLayout);

            string ChildAlignmentValue;
            ChildAlignmentValue = a.GetString(Resource.Styleable.FlowLayout_ChildAlignment);
            if (!string.IsNullOrEmpty(ChildAlignmentValue))
            {
                // Matching is exact and case-sensitive, so values such as 'Left' reach the throw
                // below.
                if (ChildAlignmentValue == "left")
                    ChildAlignment = enumChildAlignment.Left;
                else if (ChildAlignmentValue == "center")
                    ChildAlignment = enumChildAlignment.Center;
                else if (ChildAlignmentValue == "right")
                    ChildAlignment = enumChildAlignment.Right;
                else if (ChildAlignmentValue == "stretchtofit")
                    ChildAlignment = enumChildAlignment.StretchToFit;
                else
                    throw new Exception("Property ChildAlignment has an invalid value. Valid values are 'left', 'center', 'right' and 'stretchtofit'.");
            }
            else // Default = left
                ChildAlignment = enumChildAlignment.Left;

            // A unit suffix is required: '4' alone parses, but neither flag is set, so it throws.
            // Every 'px' and 'dp' is stripped before the value is parsed with the invariant
            // culture.
            string columnPaddingValue = a.GetString(Resource.Styleable.FlowLayout_ColumnPadding);
            if (!string.IsNullOrEmpty(columnPaddingValue))
            {
                float f;

                bool isPx = columnPaddingValue.EndsWith("px");
                bool isDp = columnPaddingValue.EndsWith("dp");

                if (float.TryParse(columnPaddingValue.Replace("px", "").Replace("dp", ""),
                                        System.Globalization.NumberStyles.Float,
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        out f) && (isPx | isDp))
                {
                    if (isPx)
                    {
                        // Fractions round up to whole pixels; for example, '2.2px' gives 3.
                        PAD_H = Convert.ToInt32(Math.Ceiling(f));
                    }
                    else if (isDp)
                    {
                        // dp values scale by screen density and then round up; for example,
                        // '1.5dp' at density 3 gives ceil(4.5) = 5 pixels.
                        float density = this.Resources.DisplayMetrics.Density;
                        PAD_H = (int)Math.Ceiling(f * density);
                    }
                }
                else
                    throw new Exception("Property ColumnPadding has an invalid value. Valid values are {float/integer}{dp/px}, for instance 1dp, 1px, 0.5dp or 0,5px");
            }
            else // Default = 1
                PAD_H = 1;

            // The row gap is parsed with the same rules as the column gap and feeds PAD_V.
            string rowPaddingValue = a.GetString(Resource.Styleable.FlowLayout_RowPadding);
            if (!string.IsNullOrEmpty(rowPaddingValue))
            {
                float f;

                bool isPx = rowPaddingValue.EndsWith("px");
                bool isDp = rowPaddingValue.EndsWith("dp");

                if (float.TryParse(rowPaddingValue.Replace("px", "").Replace("dp", ""),
                                        System.Globalization.NumberStyles.Float,
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        out f) && (isPx | isDp))
                {
                    if (isPx)
                    {
                        PAD_V = Convert.ToInt32(Math.Ceiling(f));
                    }
                    else if (isDp)
                    {
                        float density = this.Resources.DisplayMetrics.Density;
                        PAD_V = (int)Math.Ceiling(f * density);
                    }
                }
                else
                    throw new Exception("Property FlowLayout_RowPadding has an invalid value. Valid values are {float/integer}{dp/px}, for instance 1dp, 1px, 0.5dp or 0,5px");
            }
            else // Default = 1
                PAD_V = 1;

            a.Recycle();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Inner width and height with the view's own padding removed. Rows start at the left
            // padding, so every wrap decision compares against this width plus the left padding.
            int sizeWidth = MeasureSpec.GetSize(widthMeasureSpec) - this.PaddingLeft - this.PaddingRight;  //widthMeasureSpec -> Padding
            // This inner height caps children only under an AtMost height mode, and it is later
            // reused for the content height.
            int modeHeight = MeasureSpec.GetSize(heightMeasureSpec) - this.PaddingTop - this.PaddingBottom;

            int w = this.PaddingLeft;    // Width
            int h = this.PaddingTop;     // Height

            // Under Exactly or Unspecified, children are measured with no height limit.
            var childHeightMeasureSpec =
                MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost
                    ? MeasureSpec.MakeMeasureSpec(modeHeight, MeasureSpecMode.AtMost)
                    : MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

            List<View> views = new List<View>();

            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                child.Measure(
                        MeasureSpec.MakeMeasureSpec(sizeWidth, MeasureSpecMode.AtMost),
                        childHeightMeasureSpec);

                int childWidth = child.MeasuredWidth;

                // Gone children and zero-width children take no part in rows, gaps or size.
                if (child.Visibility == Android.Views.ViewStates.Gone)
                    childWidth = 0;

                if (childWidth != 0)
                    views.Add(child);
            }

            // Row 0 exists before any child is placed, so the rows.Max call below always has an
            // element. With no visible children, totalW is 0.
            List<RowData> rows = new List<RowData>();
            rows.Add(new RowData());

            int rowNumber = 0;
            int totalW = 0;
            
            int totalViews = views.Count;

            for (int i = 0; i < totalViews; i++)
            {
                View child = views[i];

                int childWidth = child.MeasuredWidth;

                // Worked example with PaddingLeft 10, inner width 100, PAD_H 4 and child widths
                // 40, 50, 30: w goes 10 → 54 → 108. Then 108 + 30 = 138 exceeds 110, so row 0
                // closes at width 104 and the last child opens row 1 at width 40. Row widths
                // therefore include the left padding.
                if (childWidth != 0)
                {
                    // Too long for current row -> pass to new row
                    if (w + childWidth > sizeWidth + this.PaddingLeft)
                    {
                        w -= PAD_H;     // Subtract last padding

                        rows[rowNumber].RowWidth = w;

                        // The finished row's height, which already includes its PAD_V gap, is
                        // added to the running height.
                        h += rows[rowNumber].RowHeight;

                        rowNumber++;    // Pass to new row
                        rows.Add(new RowData());

                        if (i < (totalViews - 1)) // If not last child
                        {
                            w = this.PaddingLeft + childWidth + PAD_H;
                            rows[rowNumber].RowHeight = child.MeasuredHeight + PAD_V;
                        }
                        else
                        {
                            // A wrapped last child forms the final row with no trailing gaps. Its
                            // height is added here because no later iteration will add it.
                            w = this.PaddingLeft + childWidth;
                            rows[rowNumber].RowHeight = child.MeasuredHeight;
                            h += rows[rowNumber].RowHeight;
                        }        
                        rows[rowNumber].RowWidth = w;
                    }
                    else
                    {
                        // Stores heighest child to set row height
                        if (rows[rowNumber].RowHeight < child.MeasuredHeight + PAD_V)
                            rows[rowNumber].RowHeight = child.MeasuredHeight + PAD_V;

                        // If not last child
                        if (i < (totalViews - 1))
                        {
                            // Increase width and add next padding
                            w += childWidth + PAD_H;
                            rows[rowNumber].RowWidth = w;
                        }
                        else
                        {
                            // The last child adds no trailing PAD_H, and its row drops PAD_V so
                            // that the bottom row has no gap below it. The height is added here
                            // because the loop ends.
                            w += childWidth;
                            rows[rowNumber].RowWidth = w;
                            rows[rowNumber].RowHeight -= PAD_V; // Subtract last padding
                            h += rows[rowNumber].RowHeight;
                        }
                    }

                    rows[rowNumber].ViewsInRow.Add(child);
                }
            }

            // The widest row sets the wrap-content width. For height, h minus PaddingTop is the
            // content height. Unspecified takes it as is, and AtMost takes it only when it is
            // below the inner cap. Exactly keeps the spec size less padding, and
            // SetMeasuredDimension adds the padding back.
            totalW = rows.Max(a => a.RowWidth);

            // Determine "WrapContent" measures
            if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified)
                modeHeight = h - this.PaddingTop;
            else if (MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.AtMost)
                if (h - this.PaddingTop < modeHeight)
                    modeHeight = h - this.PaddingTop; // specified WrapContent height is higher than content height
            
            // In the example above, a non-Exactly width would be 104 + PaddingRight.
            if (MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly)
                sizeWidth = MeasureSpec.GetSize(widthMeasureSpec);
            else
                sizeWidth = totalW + this.PaddingRight;

            // The top and bottom padding are added around the inner content height.
            SetMeasuredDimension(sizeWidth, modeHeight + this.PaddingTop + this.PaddingBottom);
        }

        /// <summary>
        /// Rebuilds rows with the same rules as OnMeasure, but against the laid-out width r - l,
        /// with the right padding removed (rows start at the left padding).
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Rows may extend from the left edge up to r - l less the right padding. OnMeasure
            // also compared rows against its spec width less the right padding.
            int width = r - l - this.PaddingRight;
            int w = this.PaddingLeft;
            int h = this.PaddingTop;

            List<View> views = new List<View>();

            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                int childWidth = child.MeasuredWidth;

                if (child.Visibility == Android.Views.ViewStates.Gone)
                    childWidth = 0;

                if (childWidth != 0)
                    views.Add(child);
                else
                    child.Layout(0, 0, 0, 0);   // keep from throwing a NullReferenceException when using SetVisibility(ViewStates.Gone) before At least one layout pass

            }

            // Rows are regrouped with OnMeasure's rules but without a running height. If either
            // loop changes alone, the measured rows and the laid-out rows can differ.
            List<RowData> rows = new List<RowData>();
            rows.Add(new RowData());

            int rowNumber = 0;
            int totalViews = views.Count;

            for (int i = 0; i < totalViews; i++)
            {
                View child = views[i];

                int childWidth = child.MeasuredWidth;

                if (childWidth != 0)
                {
                    if (w + childWidth > width)
                    {
                        w -= PAD_H;
                        rows[rowNumber].RowWidth = w;

                        rowNumber++;
                        rows.Add(new RowData());

                        if (i < (totalViews - 1)) // If not last child
                        {
                            w = this.PaddingLeft + childWidth + PAD_H;
                            rows[rowNumber].RowHeight = child.MeasuredHeight + PAD_V;
                        }
                        else
                        {
                            w = this.PaddingLeft + childWidth;
                            rows[rowNumber].RowHeight = child.MeasuredHeight;
                        }
                        rows[rowNumber].RowWidth = w;
                    }
                    else
                    {
                        // Stores heighest child to set row height
                        if (rows[rowNumber].RowHeight < child.MeasuredHeight + PAD_V)
                            rows[rowNumber].RowHeight = child.MeasuredHeight + PAD_V;

                        // If not last child
                        if (i < (totalViews - 1))
                        {
                            // Increase width and add next padding
                            w += childWidth + PAD_H;
                            rows[rowNumber].RowWidth = w;
                        }
                        else
                        {
                            w += childWidth;
                            rows[rowNumber].RowWidth = w;
                            rows[rowNumber].RowHeight -= PAD_V; // Subtract last padding
                        }
                    }

                    rows[rowNumber].ViewsInRow.Add(child);
                }
            }

            int totalRowWidth = rows.Max(a => a.RowWidth);

            foreach (RowData row in rows)
            {
                // Offsets are taken relative to the widest row, not to the view's width. For
                // example, a widest row of 104 and a row of 40 give PaddingLeft + 32 for Center
                // and PaddingLeft + 64 for Right; both row widths include PaddingLeft, so it
                // cancels out.
                if (ChildAlignment == enumChildAlignment.Center)
                    w = this.PaddingLeft + Convert.ToInt32(Math.Round(((totalRowWidth - row.RowWidth) / 2.00)));
                else if (ChildAlignment == enumChildAlignment.Left || ChildAlignment == enumChildAlignment.StretchToFit)
                    w = this.PaddingLeft;
                else if (ChildAlignment == enumChildAlignment.Right)
                    w = this.PaddingLeft + (totalRowWidth - row.RowWidth);

                {
                    foreach (View child in row.ViewsInRow)
                    {
                        int childWidth = child.MeasuredWidth;

                        // StretchToFit widens only the last view of each row so that its right
                        // edge lands on width. For example, a row 40 wide against a width of 110
                        // stretches that view by 70.
                        if (ChildAlignment == enumChildAlignment.StretchToFit && child == row.ViewsInRow.Last() && row.RowWidth != width)
                        {
                            childWidth += width - row.RowWidth;
                            row.RowWidth = width;
                        }

                        int childHeight = child.MeasuredHeight;

                        // A MATCH_PARENT width or height makes the child fill its row's height
                        // less the row gap. For example, a RowHeight of 34 with PAD_V 4 gives 30.
                        // The last row already lacks PAD_V, so its height is used whole.
                        if (child.LayoutParameters.Height == LayoutParams.MatchParent
                            || child.LayoutParameters.Width == LayoutParams.MatchParent)
                        {
                            if (row != rows.Last())
                            {
                                childHeight = row.RowHeight - PAD_V;
                            }
                            else
                                childHeight = row.RowHeight;
                        }

                        // Coordinates are relative to this view. The next child starts after a
                        // PAD_H gap.
                        child.Layout(w, h, w + childWidth, h + childHeight);

                        w += childWidth + PAD_H;
                    }

                }

                // RowHeight includes the PAD_V gap for every row except the last, so this steps to
                // the next row's top.
                h += row.RowHeight;
            }

        }

        /// <summary>
        /// Because of this nested type, LayoutParams.MatchParent in OnLayout resolves through
        /// MarginLayoutParams to the platform constant.
        /// </summary>
        public class LayoutParams : MarginLayoutParams
        {
            public int HorizontalSpacing;
            public int VerticalSpacing;

            public LayoutParams(int horizontalSpacing, int verticalSpacing)
              : base(0, 0)
            {
                this.HorizontalSpacing = horizontalSpacing;
                this.VerticalSpacing = verticalSpacing;
            }
        }

        /// <summary>
        /// A scratch record for one row, rebuilt on every pass. RowWidth is measured from the
        /// view's left edge, and RowHeight is the tallest child plus PAD_V, or without PAD_V on the
        /// last row.
        /// </summary>
        public class RowData
        {
            public int RowWidth;
            public int RowHeight;
            public List<View> ViewsInRow;

            public RowData()
            {
                RowWidth = 0;
                RowHeight = 0;
                ViewsInRow = new List<View>();
            }
        }
    }
}
