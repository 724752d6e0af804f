/*
 * Implements a two-thumb slider, drawn on an ImageView, whose tick marks match the entries of
 * SupportedRanges one for one. Each thumb's position is kept as a fraction from 0 to 1. That
 * fraction maps to a screen x between the left and right paddings. Touch handling converts x back
 * into a fraction, and OnDraw snaps a released thumb to the nearest tick. Drawing also records
 * each label's centre x and width, and the label-tap handler hit-tests against these, so label
 * taps rely on an earlier draw. When a touch ends or a label is tapped, the registered listener
 * receives both thumbs as zero-based tick indices.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CalnoRen;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;

namespace com.calnoren.pstouch.Views
{
    /// <summary>
    /// The bar never reads members of T. It works only with tick indices, and T just gives
    /// SupportedRanges its element type.
    /// </summary>
    public class RangeSeekBar<T> : ImageView where T : IRange
    {
        /// <summary>
        /// Receives zero-based tick indices for both thumbs. thumb1Value can exceed thumb2Value
        /// because nothing stops the thumbs from crossing.
        /// </summary>
        public interface OnRangeSeekBarChangeListener
        {
            void OnRangeSeekBarValuesChanged(RangeSeekBar<T> bar, int thumb1Value, int thumb2Value);
        }
        /// <summary>
        /// None means no thumb is under the pointer. It is also the starting value of
        /// LastPressedThumb, which keeps OnDraw from snapping anything before a thumb has been
        /// touched.
        /// </summary>
        private enum Thumb
        {
            Thumb1,
            Thumb2,
            None
        };

        public static Color DefaultColor = Color.Argb(255, 51, 181, 229);

        /// <summary>
        /// Stored in MActivePointerId before any pointer has gone down.
        /// </summary>
        public static int InvalidPointerId = 255;
        public static int ActionPointerUp = 6;
        /// <summary>
        /// 65280 is 0xFF00. Masking the action word keeps bits 8 to 15, and shifting right by 8
        /// turns them into a pointer index, as OnSecondaryPointerUp does.
        /// </summary>
        public static int ActionPointerIndexMask = 65280;
        public static int ActionPointerIndexShift = 8;

        private readonly Paint RangeSeekBarPaint = new Paint(PaintFlags.AntiAlias);

        private Bitmap ThumbImage;
        private Bitmap ThumbPressedImage;
        private float ThumbWidth;
        private float ThumbHalfWidth;
        private float ThumbHalfHeight;

        private float LineHeight;

        private float BarPaddingLeft;
        private float BarPaddingRight;

        /// <summary>
        /// The constructor seeds these with the absolute min and max. After a thumb moves, they
        /// hold a one-based tick position (index + 1) instead.
        /// </summary>
        private float AbsoluteThumb1Value;
        private float AbsoluteThumb2Value;

        /// <summary>
        /// Copies of the constructor's absolute bounds, read only by NormalizedToValue.
        /// </summary>
        private double AbsoluteMinValuePrim;
        private double AbsoluteMaxValuePrim;

        /// <summary>
        /// Thumb positions as fractions of the usable bar width, clamped to 0..1. Tick i sits at i
        /// / Positions.
        /// </summary>
        private double NormalizedThumb1Value = 0;
        private double NormalizedThumb2Value = 1;

        /// <summary>
        /// PressedThumb is cleared on touch up. LastPressedThumb keeps the last thumb touched, so
        /// OnDraw knows which thumb to snap.
        /// </summary>
        private Thumb PressedThumb = Thumb.None;
        private Thumb LastPressedThumb = Thumb.None;
        private bool NotifyWhileDragging = false;
        private OnRangeSeekBarChangeListener Listener;

        /// <summary>
        /// Number of gaps between ticks (tick count minus one). It is a float so that 1 / Positions
        /// gives a fractional step.
        /// </summary>
        private float Positions;
        private string[] PositionLabels;
        /// <summary>
        /// OnDraw fills these with each label's centre x and measured width, and EvalPressedLabel
        /// tests taps against them.
        /// </summary>
        private float[] PositionLabelsXCoords;
        private float[] PositionLabelsSizes;
        private float PositionLabelHeight;
        /// <summary>
        /// Vertical gap in pixels between the label row and the thumb row.
        /// </summary>
        private float PositionLabelOffset = 5;


        /// <summary>
        /// The x where the active pointer went down, compared against the touch slop to decide when
        /// a drag starts.
        /// </summary>
        private float MDownMotionX;

        private int MActivePointerId = InvalidPointerId;

        /// <summary>
        /// How far, in pixels, a pointer must travel before a press on a thumb turns into a drag.
        /// </summary>
        private int MScaledTouchSlop;
        private bool MIsDragging;

        public List<T> SupportedRanges;

        private bool _AllowMultipleSelection = true;

        public bool AllowMultipleSelection
        {
            get
            {
                return _AllowMultipleSelection;
            }
            set
            {
                // Switching to single selection moves thumb2 onto thumb1, so both report the same
                // tick.
                _AllowMultipleSelection = value;
                if(!value)
                {
                    NormalizedThumb2Value = NormalizedThumb1Value;
                }
                Invalidate();
            }
        }

        public RangeSeekBar(float absoluteMinValue, float absoluteMaxValue, List<T> supportedRanges, Context context, string[] positionLabels = null) : base(context)
        {
            SupportedRanges = supportedRanges;
            // Text size is 13 density-independent units converted to pixels and rounded up. At a
            // density of 2 that gives 26.
            float screenScale = Resources.DisplayMetrics.Density;
            RangeSeekBarPaint.TextSize = (int)Math.Ceiling(13 * screenScale);

            // With 5 supported ranges, Positions is 4 and the ticks sit at fractions 0, 0.25, 0.5,
            // 0.75 and 1.
            int posLength = supportedRanges.Count;
            Positions = posLength - 1;
            PositionLabels = positionLabels;
            PositionLabelsXCoords = new float[posLength];
            PositionLabelsSizes = new float[posLength];

            positionLabels = positionLabels ?? new string[0];

            // If fewer labels than ticks are given, every label is replaced by an evenly stepped
            // number. Min 0, max 10 and 5 ranges give 0, 2, 4, 6, 8, so the last label stays below
            // max.
            if (positionLabels.Length < posLength)
            {
                positionLabels = new string[posLength];
                for (int i = 0; i < posLength; i++)
                {
                    positionLabels[i] = (((absoluteMaxValue - absoluteMinValue) / posLength) * i + absoluteMinValue).ToString();
                }
                PositionLabels = positionLabels;
            }

            // Initialize images
            ThumbImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.seek_thumb_normal);
            ThumbPressedImage = BitmapFactory.DecodeResource(Resources, Resource.Drawable.seek_thumb_pressed);

            // The bitmap's size sets the thumb hit area and the paddings. LineHeight below is 0.3
            // of half the thumb height, so a 40 px tall thumb gives 6 px for both the bar
            // thickness and the tick height.
            ThumbWidth = ThumbImage.Width;
            ThumbHalfWidth = 0.5f * ThumbWidth;
            ThumbHalfHeight = 0.5f * ThumbImage.Height;

            // The height of a range tick
            LineHeight = 0.3f * ThumbHalfHeight;

            // Get the maximum height of the position labels
            Rect rect = new Rect();
            // labelHeight ends as the height of the tallest multi-line label, so the label row
            // fits every label. After this loop, rect is reused as scratch space.
            int labelHeight = 0;
            for(int i = 0; i < positionLabels.Count(); i++)
            {
                rect = MeasureMultilineText(new Java.Lang.String(positionLabels[i]), RangeSeekBarPaint);
                int currHeight = rect.Height();
                if(currHeight > labelHeight)
                {
                    labelHeight = currHeight;
                }
            }
            PositionLabelHeight = labelHeight;
            // Reading the first and last labels requires at least one label, so supportedRanges
            // must not be empty. Each side is padded by the larger of half the thumb and half the
            // end label, so neither is clipped. A 40 px thumb with a 60 px first label gives a
            // left padding of 30.
            RangeSeekBarPaint.GetTextBounds(positionLabels[0], 0, positionLabels[0].Length, rect);
            float labelWidth = rect.Width();
            BarPaddingLeft = (ThumbHalfWidth >= labelWidth / 2) ? ThumbHalfWidth : labelWidth / 2;
            RangeSeekBarPaint.GetTextBounds(positionLabels.Last(), 0, positionLabels.Last().Length, rect);
            labelWidth = rect.Width();
            BarPaddingRight = (ThumbHalfWidth >= labelWidth / 2) ? ThumbHalfWidth : labelWidth / 2;

            // These hold the absolute min and max only until a thumb moves. After that,
            // SetNormalizedThumb1Value, SetNormalizedThumb2Value and OnDraw overwrite them with
            // one-based tick positions.
            AbsoluteThumb1Value = absoluteMinValue;
            AbsoluteThumb2Value = absoluteMaxValue;
            AbsoluteMinValuePrim = AbsoluteThumb1Value;
            AbsoluteMaxValuePrim = AbsoluteThumb2Value;

            Focusable = true;
            FocusableInTouchMode = true;

            // Single selection is forced when the edited method's ranging is a FixedCurrentRange.
            // The setter copies NormalizedThumb1Value and calls Invalidate, so the fields must be
            // set up first.
            AllowMultipleSelection = !(AppSession.MethodForEditor.Ranging is FixedCurrentRange); //Set this last;

            Init();
        }

        private void Init()
        {
            // The system's touch slop, already scaled to the screen density.
            MScaledTouchSlop = ViewConfiguration.Get(Context).ScaledTouchSlop;
        }

        public bool IsNotifyWhileDragging()
        {
            return NotifyWhileDragging;
        }

        public void SetNotifyWhileDragging(bool flag)
        {
            NotifyWhileDragging = flag;
        }

        public float GetAbsoluteThumb1Value()
        {
            return AbsoluteThumb1Value;
        }

        public float GetAbsoluteThumb2Value()
        {
            return AbsoluteThumb2Value;
        }

        /// <summary>
        /// Turns the fraction back into a zero-based tick index. With Positions 4, 0.6 / 0.25 =
        /// 2.4, which rounds to 2. Math.Round sends halves to the even neighbour, so 2.5 becomes 2.
        /// </summary>
        public int GetSelectedThumb1Value()
        {
            return (int)Math.Round(NormalizedThumb1Value / (1 / Positions));
        }

        /// <summary>
        /// Accepts a tick index from 0 to Positions inclusive and throws otherwise. In
        /// single-selection mode both thumbs move to that tick.
        /// </summary>
        public void SetSelectedThumb1Value(float value)
        {
            if (value <= Positions && value >= 0)
            {
                float normalized = 1 / Positions * value;
                SetNormalizedThumb1Value(normalized);
                if(!AllowMultipleSelection)
                {
                    SetNormalizedThumb2Value(normalized);
                }
            }
            else
            {
                throw new Java.Lang.IllegalArgumentException("Index is out of bounds, cannot be lower than zero or higher than the number of positions");
            }

        }

        /// <summary>
        /// Same conversion as GetSelectedThumb1Value, applied to thumb2's fraction.
        /// </summary>
        public int GetSelectedThumb2Value()
        {
            return (int)Math.Round(NormalizedThumb2Value / (1 / Positions));
        }

        /// <summary>
        /// Mirror of SetSelectedThumb1Value for thumb2. It takes an int index and uses the same
        /// bounds check.
        /// </summary>
        public void SetSelectedThumb2Value(int value)
        {
            if (value <= Positions && value >= 0)
            {
                float normalized = 1 / Positions * value;

                SetNormalizedThumb2Value(normalized);
                if (!AllowMultipleSelection)
                {
                    SetNormalizedThumb1Value(normalized);
                }
            }
            else
            {
                throw new Java.Lang.IllegalArgumentException("Index is out of bounds, cannot be lower than zero or higher than number of positions");
            }
        }

        public void SetOnRangeSeekBarChangeListener(OnRangeSeekBarChangeListener listener)
        {
            Listener = listener;
        }


        /// <summary>
        /// Returns false while disabled, so the event goes elsewhere. A press that misses both
        /// thumbs returns the base result, and every other event returns true so the gesture keeps
        /// arriving here.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent mEvent)
        {
            if (!Enabled)
            {
                return false;
            }

            int pointerIndex;

            // Masking drops the pointer index bits, so PointerDown and PointerUp match whichever
            // finger caused them.
            MotionEventActions action = mEvent.Action & MotionEventActions.Mask;

            switch (action)
            {
                case MotionEventActions.Down:
                    // The newest pointer becomes the active one. Later events look its index up
                    // again with FindPointerIndex because indices can shift between events.
                    MActivePointerId = mEvent.GetPointerId(mEvent.PointerCount - 1);

                    pointerIndex = mEvent.FindPointerIndex(MActivePointerId);

                    MDownMotionX = mEvent.GetX(pointerIndex);

                    PressedThumb = EvalPressedThumb(MDownMotionX);
                    LastPressedThumb = PressedThumb;

                    // A press that misses both thumbs is tried as a label tap and then handed to
                    // the base ImageView.
                    if (PressedThumb == Thumb.None)
                    {
                        EvalPressedLabel(MDownMotionX);
                        return base.OnTouchEvent(mEvent);
                    }

                    // A press on a thumb starts dragging at once and moves the thumb under the
                    // finger. The parent is asked not to intercept, so a scrolling container does
                    // not take over the gesture.
                    Pressed = true;

                    Invalidate();
                    OnStartTrackingTouch();
                    TrackTouchEvent(mEvent);
                    AttemptClaimDrag();
                    break;
                case MotionEventActions.Move:
                    // Moves are ignored unless a thumb is pressed. Until dragging starts, the
                    // pointer must travel horizontally more than the touch slop.
                    if (PressedThumb != Thumb.None)
                    {
                        if (MIsDragging)
                        {
                            TrackTouchEvent(mEvent);
                        }
                        else
                        {
                            pointerIndex = mEvent.FindPointerIndex(MActivePointerId);
                            if (Math.Abs(mEvent.GetX(pointerIndex) - MDownMotionX) > MScaledTouchSlop)
                            {
                                Pressed = true;
                                Invalidate();
                                OnStartTrackingTouch();
                                TrackTouchEvent(mEvent);
                                AttemptClaimDrag();
                            }
                        }

                        // During movement the listener fires only if SetNotifyWhileDragging(true)
                        // was called.
                        if (NotifyWhileDragging && Listener != null)
                        {
                            Listener.OnRangeSeekBarValuesChanged(this, GetSelectedThumb1Value(), GetSelectedThumb2Value());
                        }
                    }
                    break;
                case MotionEventActions.Up:
                    // A drag ends with one last position update. Pressed is cleared so the next
                    // OnDraw snaps the thumb to a tick.
                    if (MIsDragging)
                    {
                        TrackTouchEvent(mEvent);
                        OnStopTrackingTouch();
                        Pressed = false;
                    }
                    else
                    {
                        // Touch up when we never crossed the touch slop threshold should
                        // be interpreted as a tap-seek to that location.
                        OnStartTrackingTouch();
                        TrackTouchEvent(mEvent);
                        OnStopTrackingTouch();
                    }

                    // With no thumb pressed, both thumbs are drawn with the normal bitmap again.
                    PressedThumb = Thumb.None;

                    Invalidate();
                    // The listener hears about every touch up, whether or not NotifyWhileDragging
                    // is set.
                    if (Listener != null)
                    {
                        Listener.OnRangeSeekBarValuesChanged(this, GetSelectedThumb1Value(), GetSelectedThumb2Value());
                    }

                    break;
                case MotionEventActions.PointerDown:
                    // A second finger becomes the active pointer and takes over the drag from
                    // where it touched.
                    int index = mEvent.PointerCount - 1;

                    MDownMotionX = mEvent.GetX(index);

                    MActivePointerId = mEvent.GetPointerId(index);

                    Invalidate();
                    break;
                case MotionEventActions.PointerUp:
                    OnSecondaryPointerUp(mEvent);
                    Invalidate();
                    break;
                // Cancel stops dragging with no final position update and no listener call.
                case MotionEventActions.Cancel:
                    if (MIsDragging)
                    {
                        OnStopTrackingTouch();
                        Pressed = false;
                    }
                    Invalidate();
                    break;

            }
            return true;
        }

        /// <summary>
        /// If the lifted pointer is the active one, control passes to index 1 when index 0 lifted,
        /// or to index 0 otherwise. Lifting index 0 of two pointers hands the drag to index 1.
        /// </summary>
        private void OnSecondaryPointerUp(MotionEvent mEvent)
        {
            int pointerIndex = ((int)mEvent.Action & ActionPointerIndexMask) >> ActionPointerIndexShift;
            int pointerId = mEvent.GetPointerId(pointerIndex);
            if (pointerId == MActivePointerId)
            {
                int newPointerIndex = pointerIndex == 0 ? 1 : 0;
                MDownMotionX = mEvent.GetX(newPointerIndex);
                MActivePointerId = mEvent.GetPointerId(newPointerIndex);
            }
        }

        /// <summary>
        /// Moves the pressed thumb to the fraction under the active pointer. In single-selection
        /// mode the other thumb follows, so the two stay equal.
        /// </summary>
        private void TrackTouchEvent(MotionEvent mEvent)
        {
            int pointerIndex = mEvent.FindPointerIndex(MActivePointerId);
            float x = mEvent.GetX(pointerIndex);
            if (Thumb.Thumb1.Equals(PressedThumb))
            {
                SetNormalizedThumb1Value(ScreenToNormalized(x));
                if(!AllowMultipleSelection) { SetNormalizedThumb2Value(ScreenToNormalized(x)); }
            }
            else if (Thumb.Thumb2.Equals(PressedThumb))
            {
                SetNormalizedThumb2Value(ScreenToNormalized(x));
                if(!AllowMultipleSelection) { SetNormalizedThumb1Value(ScreenToNormalized(x)); }
            }
        }

        /// <summary>
        /// Without this, a scrolling parent could intercept the horizontal drag.
        /// </summary>
        private void AttemptClaimDrag()
        {
            if (Parent != null)
            {
                Parent.RequestDisallowInterceptTouchEvent(true);
            }
        }

        private void OnStartTrackingTouch()
        {
            MIsDragging = true;
        }

        private void OnStopTrackingTouch()
        {
            MIsDragging = false;
        }

        /// <summary>
        /// Width falls back to 200 px only when the parent gives no constraint. Height is label
        /// row, plus gap, plus thumb bitmap, capped by any given height and rounded up.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {

            int width = 200;
            if (MeasureSpec.GetMode(widthMeasureSpec) != MeasureSpecMode.Unspecified)
            {
                width = MeasureSpec.GetSize(widthMeasureSpec);
            }

            float height = PositionLabelHeight + PositionLabelOffset + ThumbImage.Height;
            if (MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Unspecified)
            {
                height = Math.Min(height, MeasureSpec.GetSize(heightMeasureSpec));
            }

            SetMeasuredDimension(width, Convert.ToInt32(Math.Ceiling(height)));
        }

        // Draws the seekbar and handles
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // A horizontal strip LineHeight thick, centred on the thumbs' vertical middle and
            // running between the two paddings. The same rect is reused later for the active
            // segment.
            RectF seekBar = new RectF(BarPaddingLeft, PositionLabelHeight + PositionLabelOffset + ThumbHalfHeight - LineHeight / 2, Width - BarPaddingRight, PositionLabelHeight + PositionLabelOffset + ThumbHalfHeight + LineHeight / 2);

            // Draw full seekbar
            RangeSeekBarPaint.SetStyle(Paint.Style.Fill);
            RangeSeekBarPaint.Color = Color.Gray;
            RangeSeekBarPaint.AntiAlias = true;
            canvas.DrawRect(seekBar, RangeSeekBarPaint);

            // Draw markers & labels
            float strokeWidth = 3;
            for (int i = 0; i <= Positions; i++)
            {
                // Tick i goes at fraction i / Positions as a 3 px wide mark that starts at that x,
                // so the mark extends to the right of the exact point.
                float screenNormalized = NormalizedToScreen(i * (1 / Positions));
                if (screenNormalized == 0)
                {
                    screenNormalized = BarPaddingLeft;
                }

                RectF positionLine = new RectF(screenNormalized, PositionLabelHeight + PositionLabelOffset + ThumbHalfHeight - LineHeight / 2, screenNormalized + strokeWidth, PositionLabelHeight + PositionLabelOffset + ThumbHalfHeight + LineHeight / 2);
                RangeSeekBarPaint.Color = Color.Black;
                canvas.DrawRect(positionLine, RangeSeekBarPaint);

                // Write labels
                if (PositionLabels.Length != 0 && i < PositionLabels.Length)
                {
                    // Only ticks that have a label record a centre and width. The label block is
                    // centred on the tick by shifting it left by half its width.
                    Java.Lang.String labelString = new Java.Lang.String(PositionLabels[i]);

                    // Measure multiline string
                    Rect strWidth = MeasureMultilineText(labelString, RangeSeekBarPaint);

                    PositionLabelsXCoords[i] = screenNormalized;
                    screenNormalized = screenNormalized - strWidth.Width() / 2;

                    // Draw multiline string
                    DrawMultilineText(labelString, Convert.ToInt32(Math.Round(screenNormalized)), Convert.ToInt32(Math.Round(PositionLabelHeight - ThumbHalfHeight)), RangeSeekBarPaint, (canvas));
                    PositionLabelsSizes[i] = strWidth.Width();
                }
            }


            // While no thumb is pressed, the last touched thumb is snapped to the nearest tick.
            // With Positions 4, a fraction of 0.6 gives 2.4, which rounds to 2, is stored as
            // position 3, and becomes fraction 0.5.
            if (!Pressed && LastPressedThumb == Thumb.Thumb1)
            {
                //Normalized values are only between 0 and 1
                //Here we get absoluteValueMin and absoluteValueMax
                AbsoluteThumb1Value = (float)Math.Round(NormalizedThumb1Value / (1 / Positions)) + 1;
                double normalizedThumb1Value = (AbsoluteThumb1Value - 1) * (1 / Positions);
                NormalizedThumb1Value = normalizedThumb1Value;
                if (!AllowMultipleSelection)
                {
                    NormalizedThumb2Value = normalizedThumb1Value;
                }
            }
            else if (!Pressed && LastPressedThumb == Thumb.Thumb2)
            {
                //Normalized values are only between 0 and 1
                //Here we get absoluteValueMin and absoluteValueMax
                AbsoluteThumb2Value = (float)Math.Round(NormalizedThumb2Value / (1 / Positions)) + 1;
                double normalizedThumb2Value = (AbsoluteThumb2Value - 1) * (1 / Positions);
                NormalizedThumb2Value = normalizedThumb2Value;
                if (!AllowMultipleSelection)
                {
                    NormalizedThumb1Value = normalizedThumb2Value;
                }
            }


            // Calculate the location of the thumb being displayed for thumbs 1 and 2
            if (NormalizedThumb1Value < NormalizedThumb2Value)
            {
                seekBar.Left = NormalizedToScreen(NormalizedThumb1Value);
                seekBar.Right = NormalizedToScreen(NormalizedThumb2Value);
            }
            else
            {
                seekBar.Right = NormalizedToScreen(NormalizedThumb1Value);
                seekBar.Left = NormalizedToScreen(NormalizedThumb2Value);
            }

            // Draw seekbar active
            RangeSeekBarPaint.Color = DefaultColor;
            canvas.DrawRect(seekBar, RangeSeekBarPaint);

            // Thumb2 is drawn last, so it appears on top when the thumbs overlap.
            DrawThumb(NormalizedToScreen(NormalizedThumb1Value), Thumb.Thumb1.Equals(PressedThumb), canvas);
            DrawThumb(NormalizedToScreen(NormalizedThumb2Value), Thumb.Thumb2.Equals(PressedThumb), canvas);
        }

        /// <summary>
        /// Draws newline-separated text as a block with its left edge at x and the first baseline
        /// at y. Each shorter line is centred inside the longest line's width, so a 30 px line
        /// under a 50 px longest line starts at x + 10. Lines are spaced 1.2 times the height of
        /// "Ig".
        /// </summary>
        public void DrawMultilineText(Java.Lang.String str, int x, int y, Paint paint, Canvas canvas)
        {
            // Find longest multiline string
            Rect rect = new Rect();
            int lineHeight = 0;
            int yoffset = 0;
            string[] lines = str.Split("\n");

            // Set height of each line (height of text + 20%)
            paint.GetTextBounds("Ig", 0, 2, rect);
            lineHeight = (int)(rect.Height() * 1.2);
            float longestLineWidth = 0;
            for(int i = 0; i < lines.Length; i++)
            {
                paint.GetTextBounds(lines[i], 0, lines[i].Length, rect);
                float textWidth = rect.Width();
                if (textWidth > longestLineWidth)
                {
                    longestLineWidth = textWidth;
                }
            }

            for (int i = 0; i < lines.Length; i++)
            {
                paint.GetTextBounds(lines[i], 0, lines[i].Length, rect);
                float lineWidth = rect.Width();
                if (lineWidth == longestLineWidth)
                {
                    canvas.DrawText(lines[i], x, y + yoffset, paint);
                }
                else
                {
                    canvas.DrawText(lines[i], x + (longestLineWidth - lineWidth) / 2, y + yoffset, paint);
                }
                yoffset = yoffset + lineHeight;
            }

        }

        /// <summary>
        /// Returns a rect at the origin. Its height is full line spacing for every line but the
        /// last, plus one unspaced text height: an "Ig" height of 10 gives spacing 12, so two lines
        /// measure 22. Width is the largest right edge of any line, starting from the "Ig" bounds.
        /// </summary>
        public Rect MeasureMultilineText(Java.Lang.String str, Paint paint)
        {
            // Find longest multiline string
            Rect rectOut = new Rect();
            Rect rectIn = new Rect();
            int lineHeight = 0;
            string[] lines = str.Split("\n");

            // Set height of each line (height of text + 20%)
            paint.GetTextBounds("Ig", 0, 2, rectOut);
            lineHeight = (int)(rectOut.Height() * 1.2);

            rectOut.Bottom = Convert.ToInt32(Math.Round((lineHeight * (lines.Length - 1) + lineHeight / 1.2)));
            rectOut.Top = 0;
            rectOut.Left = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                paint.GetTextBounds(lines[i], 0, lines[i].Length, rectIn);
                if (rectIn.Right > rectOut.Right)
                {
                    rectOut.Right = rectIn.Right;
                }
            }
            return rectOut;
        }


        // Saves the state upon rotation
        protected override IParcelable OnSaveInstanceState()
        {
            // "Min" and "Max" hold thumb1 and thumb2 as they are, even when thumb1 has the larger
            // fraction.
            Bundle bundle = new Bundle();
            bundle.PutParcelable("SUPER", base.OnSaveInstanceState());
            bundle.PutDouble("Min", NormalizedThumb1Value);
            bundle.PutDouble("Max", NormalizedThumb2Value);
            bundle.PutDouble("AbsoluteMaxValue", AbsoluteThumb2Value);
            bundle.PutDouble("AbsoluteMinValue", AbsoluteThumb1Value);

            return bundle;
        }

        // Restored the state upon rotation
        protected override void OnRestoreInstanceState(IParcelable parcel)
        {
            // Expects the Bundle built by OnSaveInstanceState; the cast throws for any other
            // parcel type.
            Bundle bundle = (Bundle)parcel;
            base.OnRestoreInstanceState(bundle.GetParcelable("SUPER").JavaCast<IParcelable>());
            NormalizedThumb1Value = bundle.GetDouble("Min");
            NormalizedThumb2Value = bundle.GetDouble("Max");
            AbsoluteThumb2Value = (float)bundle.GetDouble("AbsoluteMaxValue");
            AbsoluteThumb1Value = (float)bundle.GetDouble("AbsoluteMinValue");
        }

        /// <summary>
        /// Centres the bitmap horizontally on screenCoord, with its top just below the label row
        /// and gap.
        /// </summary>
        private void DrawThumb(float screenCoord, bool pressed, Canvas canvas)
        {
            float thumbLeft = screenCoord - ThumbHalfWidth;
            canvas.DrawBitmap(pressed ? ThumbPressedImage : ThumbImage, thumbLeft, PositionLabelHeight + PositionLabelOffset, RangeSeekBarPaint);
        }

        /// <summary>
        /// When both thumbs are within reach, as when they overlap, thumb1 wins.
        /// </summary>
        private Thumb EvalPressedThumb(float touchX)
        {
            Thumb result = Thumb.None;

            bool IsInThumb1Range = IsInThumbRange(touchX, NormalizedThumb1Value);
            bool IsInThumb2Range = IsInThumbRange(touchX, NormalizedThumb2Value);

            if (IsInThumb1Range && IsInThumb2Range)
            {
                result = Thumb.Thumb1;
            }
            else if (IsInThumb1Range)
            {
                result = Thumb.Thumb1;
            }
            else if (IsInThumb2Range)
            {
                result = Thumb.Thumb2;
            }

            return result;
        }

        /// <summary>
        /// Finds the first label whose recorded span contains touchX and moves one thumb to it. If
        /// the two positions share an integer part, thumb1 moves. Otherwise the nearer thumb moves,
        /// with ties going to thumb1. With thumbs at positions 2 and 5, a tap on index 3 (position
        /// 4) gives distances 2 and 1, so thumb2 moves. The listener is called even when no label
        /// is hit.
        /// </summary>
        private void EvalPressedLabel(float touchX)
        {
            for(int i = 0; i < PositionLabels.Count(); i++)
            {
                if (touchX >= PositionLabelsXCoords[i] - (PositionLabelsSizes[i] / 2) && touchX <= PositionLabelsXCoords[i] + (PositionLabelsSizes[i] / 2))
                {
                    if ((int)AbsoluteThumb1Value == (int)AbsoluteThumb2Value)
                    {
                        //Range hasn't been set
                        SetSelectedThumb1Value(i);
                        break;
                    }
                    else
                    {
                        //Range has been set
                        if (Math.Abs(AbsoluteThumb1Value - (i + 1)) < Math.Abs(AbsoluteThumb2Value - (i + 1)))
                        {
                            SetSelectedThumb1Value(i);
                            break;
                        }
                        else if (Math.Abs(AbsoluteThumb1Value - (i + 1)) > Math.Abs(AbsoluteThumb2Value - (i + 1)))
                        {
                            SetSelectedThumb2Value(i);
                            break;
                        }
                        else
                        {
                            //Either is as close as the other
                            //Closest to the left
                            SetSelectedThumb1Value(i);
                            break;
                        }
                    }
                }

            }
            if (Listener != null)
            {
                Listener.OnRangeSeekBarValuesChanged(this, GetSelectedThumb1Value(), GetSelectedThumb2Value());
            }
        }

        /// <summary>
        /// A touch counts as on a thumb when it is within half the thumb's width of that thumb's
        /// centre.
        /// </summary>
        private bool IsInThumbRange(float touchX, double normalizedThumbValue)
        {
            return Math.Abs(touchX - NormalizedToScreen(normalizedThumbValue)) <= ThumbHalfWidth;
        }

        /// <summary>
        /// The position is taken from the unclamped input, and only the stored fraction is clamped
        /// to 0..1. With Positions 4, an input of 0.5 gives position 3.
        /// </summary>
        public void SetNormalizedThumb1Value(double value)
        {
            AbsoluteThumb1Value = (float)(value / (1f / Positions)) + 1;
            NormalizedThumb1Value = Math.Max(0d, Math.Min(1d, value));
            Invalidate();
        }

        public void SetNormalizedThumb2Value(double value)
        {
            AbsoluteThumb2Value = (float)(value / (1 / Positions)) + 1;
            NormalizedThumb2Value = Math.Max(0d, Math.Min(1d, value));

            Invalidate();
        }

        /// <summary>
        /// Straight-line mapping between the stored bounds: min 10, max 20 and fraction 0.25 give
        /// 12.5.
        /// </summary>
        private float NormalizedToValue(double normalized)
        {
            return (float)(AbsoluteMinValuePrim + normalized * (AbsoluteMaxValuePrim - AbsoluteMinValuePrim));
        }

        /// <summary>
        /// Adds the left padding to the fraction of the space between the paddings. Width 220 with
        /// paddings of 20 maps 0.5 to 110.
        /// </summary>
        private float NormalizedToScreen(double normalizedCoord)
        {
            return (float)(BarPaddingLeft + normalizedCoord * (Width - (BarPaddingLeft + BarPaddingRight)));
        }

        /// <summary>
        /// Inverse of NormalizedToScreen. It returns 0 while the width is no more than twice the
        /// left padding, such as when Width is still 0. Results are clamped, so dragging past
        /// either end pins the thumb there. With width 220 and paddings of 20, x = 120 gives 100 /
        /// 180 ≈ 0.56.
        /// </summary>
        private double ScreenToNormalized(float screenCoord)
        {
            int width = Width;
            if (width <= 2 * BarPaddingLeft)
            {
                return 0d;
            }

            double result = (screenCoord - BarPaddingLeft) / (width - (BarPaddingLeft + BarPaddingRight));
            return Math.Min(1d, Math.Max(0d, result));
        }
    }
}
