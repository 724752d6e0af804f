using System;
using Android.App;
using CalnoRen.CalbeNia.Plot.UIAdapter;
using CalnoRen.CalbeNia.Plot.Wrappers;
using System.Drawing;
using System.Threading;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using Android.Content;

namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    /// <summary>
    /// Graph UI Adapter specific to Android.
    /// </summary>
    public class PlotGeneratorAndroidUIAdapter<T, U> : PlotGeneratorUIAdapterBase<U>, IPlotGeneratorAndroidUIAdapter where T:global::Android.Views.View, IAndroidAdapterPlotUIControl where U : IPlotGenerator
    {
        /// <summary>
        /// The Parent activity this UI Adapter is attached to.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private Activity _ParentActivity;

        /// <summary>
        /// Initializes a new instance of the graph UI Adapter.
        /// </summary>
        /// <param name="parentActivity">The parent activity.</param>
        /// <param name="dPIScaleFactor">The scale factor to translate between dp's and pixels.</param>
        public PlotGeneratorAndroidUIAdapter(Activity parentActivity, float dPIScaleFactor)
        {
            this.DPIScaleFactor = dPIScaleFactor;
            this.ParentActivity = parentActivity;
        }

        /// <summary>
        /// The Parent activity this UI Adapter is attached to.
        /// </summary>
        public Activity ParentActivity { get { return _ParentActivity; } set { _ParentActivity = value; } }

        /// <summary>
        /// Gets and sets the Thread Manager controlling this adapter.
        /// </summary>
        private PlotGeneratorAndroidUIAdapterThreadManager _ThreadManager;

        /// <summary>
        /// Gets and sets the Thread Manager controlling this adapter.
        /// </summary>
        public PlotGeneratorAndroidUIAdapterThreadManager ThreadManager { get { return _ThreadManager; } set { _ThreadManager = value; } }

        /// <summary>
        /// The UI control object rendered by this UI Adapter.
        /// </summary>
        private T _UIControl;

        /// <summary>
        /// The UI control object rendered by this UI Adapter.
        /// </summary>
        public T UIControl { get { return _UIControl; } set { _UIControl = value; } }

        /// <summary>
        /// The scale factor to translate between dp's and pixels.
        /// </summary>
        private float _DPIScaleFactor;

        /// <summary>
        /// The scale factor to translate between dp's and pixels.
        /// </summary>
        public float DPIScaleFactor { get { return _DPIScaleFactor; } set { _DPIScaleFactor = value; } }

		/// <summary>
		/// Gets the size of the top axis offset area in dips.
		/// </summary>
		public int TopAxisOffsetInDIP => Convert.ToInt32(Math.Ceiling(TopAxisOffset * DPIScaleFactor));

		/// <summary>
		/// Gets the size of the top right axis offset area in dips.
		/// </summary>
		public int RightAxisOffsetInDIP => Convert.ToInt32(Math.Ceiling(RightAxisOffset * DPIScaleFactor));

		/// <summary>
		/// Gets the size of the bottom axis offset area in dips.
		/// </summary>
		public int BottomAxisOffsetInDIP => Convert.ToInt32(Math.Ceiling(BottomAxisOffset * DPIScaleFactor));

		/// <summary>
		/// Gets the left axis offset in dips.
		/// </summary>
		public int LeftAxisOffsetInDIP => Convert.ToInt32(Math.Ceiling(LeftAxisOffset * DPIScaleFactor));

		/// <summary>
		/// Gets or sets the top axis offset.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		private int _TopAxisOffset = PlotSettingsAndroid.TopAxisOffset;

		/// <inheritdoc/>
		public override int TopAxisOffset
		{
            get
            {
                if (this.PlotGenerator.DrawSecondaryXAxis)
                {
                    // With a secondary X axis, room for two top-axis label heights is added on top
                    // of the configured top offset.
                    return _TopAxisOffset + 2 * this.GetAxisNameLabelHeight(this.PlotGenerator.XAxisTop);
                }

                return _TopAxisOffset;
            }
            set { _TopAxisOffset = value; }
		}

		/// <summary>
		/// Gets or sets the right axis offset.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		private int _RightAxisOffset = PlotSettingsAndroid.RightAxisOffset;

		/// <inheritdoc/>
		public override int RightAxisOffset
		{
            get
            {
                if (this.PlotGenerator.DrawSecondaryYAxis)
                {
                    // With a secondary Y axis, room for four right-axis label heights is added on
                    // top of the configured right offset.
                    return _RightAxisOffset + 4 * this.GetAxisNameLabelHeight(this.PlotGenerator.YAxisRight);
                }

                return _RightAxisOffset;

            }
            set { _RightAxisOffset = value; }
		}

		/// <summary>
		/// Gets or sets the bottom axis offset.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		private int _BottomAxisOffset = PlotSettingsAndroid.BottomAxisOffset;

        /// <inheritdoc/>
        public override int BottomAxisOffset { get { return _BottomAxisOffset; } set { _BottomAxisOffset = value; } }

		/// <summary>
		/// Gets or sets the left axis offset.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		private int _LeftAxisOffset = PlotSettingsAndroid.LeftAxisOffsetPortrait;

		/// <inheritdoc/>
		public override int LeftAxisOffset { get { return _LeftAxisOffset; } set { _LeftAxisOffset = value; } }

		/// <inheritdoc/>
		public override int Height => UIControl.CanvasSize.Height;

		/// <inheritdoc/>
		public override int Width => UIControl.CanvasSize.Width;

		/// <summary>
		/// The result is in dp, because MeasureString divides the pixel bounds by DPIScaleFactor.
		/// </summary>
		protected override int GetAxisNameLabelHeight(Axis axis)
		{
			return MeasureString(axis.Label, PlotFonts.AxisLabelsFont).Height;
		}

		/// <summary>
		/// Initializes the graph UI Adapter.
		/// </summary>
		/// <param name="plotGenerator">The graph to use.</param>
		/// <param name="uIControl">The UI Element to use.</param>
		public virtual void Init(U plotGenerator, T uIControl)
		{
			this.UIControl = uIControl;

			this.PlotGenerator = plotGenerator;

			this.ThreadManager = new PlotGeneratorAndroidUIAdapterThreadManager(this.UIControl);

		}

		/// <summary>
		/// Disposes the graph UI Adapter.
		/// </summary>
		public override void Dispose()
		{
			this.UIControl.Dispose();
		}

		/// <summary>
		/// Clears the canvas.
		/// </summary>
		public override void ClearCanvas()
		{
            if (this.UIControl.PlotCanvas != null)
                this.UIControl.PlotCanvas.Dispose();
            // The canvas is recreated over the buffered bitmap rather than reused, so no rotation
            // or other state from the previous frame carries into the next one.
            this.UIControl.PlotCanvas = new global::Android.Graphics.Canvas(this.UIControl.BufferedBitmap);
            // Erasing the bitmap after attaching the canvas clears every pixel to the background
            // colour, whatever transform the new canvas later receives.
            this.UIControl.BufferedBitmap.EraseColor((int)AndroidResources.PlotColors[PlotColors.BackgroundColor]);
		}

		/// <summary>
		/// Rotates the canvas.
		/// </summary>
		/// <param name="angleInDegrees">The angle in degrees to rotate.</param>
		public override void RotateCanvas(int angleInDegrees)
		{
			this.UIControl.PlotCanvas.Rotate(angleInDegrees);
		}

		/// <summary>
		/// Renders the canvas.
		/// </summary>
		public override void RenderCanvas()
		{
			// IsRendering is raised under IsRenderingLock before the UI-thread work is posted, so
			// other threads reading the flag see a render in progress from this point on.
			System.Threading.Monitor.Enter(this.ThreadManager.IsRenderingLock);
			try
			{
				this.ThreadManager.IsRendering = true;
			}
			finally
			{
				System.Threading.Monitor.Exit(this.ThreadManager.IsRenderingLock);
			}

			// The bitmap may only be pushed to the surface on the UI thread; the flag is cleared
			// only after that post has run, not when this method returns.
			this.ParentActivity.RunOnUiThread(new Java.Lang.Runnable(() =>
			{

				// Locking the control serialises the surface lock and post with any other code
				// that also locks on the control.
				lock (this.UIControl)
				{
					using (var canvas = this.UIControl.LockCanvas())
					{
						// LockCanvas can return null, for example when no surface is available;
						// the frame is then skipped, but IsRendering is still cleared below.
						if (canvas != null)
						{
							// Draw the cached bitmap
							try
							{
								// The bitmap is drawn at 0,0 without scaling, because everything
								// drawn into it is already in pixels.
								canvas.DrawBitmap(this.UIControl.BufferedBitmap, 0.0f, 0.0f, null);
							}
							finally
							{
								// NOTE that this MUST be the same lock as above...
							    this.UIControl.UnlockCanvasAndPost(canvas);
							}
						}
					}
				}

				// This clears the flag even when no frame was posted, so a missing surface cannot
				// leave IsRendering stuck at true.
				lock (this.ThreadManager.IsRenderingLock)
				{
					this.ThreadManager.IsRendering = false;
				}

			}));
		}

		/// <inheritdoc/>
		public override void RunOnPlotThread(string name, Action action, enumThreadType threadType = enumThreadType.Miscellaneous, bool requiresTextureAvailable = true)
		{

			Action nextAction = () =>
			{
				action();
			};

			this.ThreadManager.QueueThread(nextAction, threadType, requiresTextureAvailable);
		}

		/// <inheritdoc/>
		public override void RunOnPlotThreadUnsafe(string name, Action action, enumThreadType threadType = enumThreadType.Miscellaneous, bool requiresTextureAvailable = true)
		{
			this.ThreadManager.QueueThread(action, threadType, requiresTextureAvailable);
		}

		/// <inheritdoc/>
		public override bool IsThreadQueued(enumThreadType threadType)
		{
			return this.ThreadManager.IsThreadQueued(threadType);
		}

		#region Plot functions

		/// <inheritdoc/>
		public override void DrawGradient(RectangleF rect, PlotGradients gradient)
		{
			// The gradient paint is built once and cached in AndroidResources.Gradients. Its
			// shader coordinates come from the rect of the first call only, and are multiplied
			// by DPIScaleFactor.
			if (AndroidResources.Gradients[gradient].Item2 == null)
			{
				// Generate gradient if it is not available yet
				var plotPaintStroke = new global::Android.Graphics.Paint
				{
					Color = new global::Android.Graphics.Color(AndroidResources.Gradients[gradient].Item1.Color1.R, AndroidResources.Gradients[gradient].Item1.Color1.G, AndroidResources.Gradients[gradient].Item1.Color1.B),
					AntiAlias = true,
					StrokeWidth = 5
				};

				plotPaintStroke.SetStyle(global::Android.Graphics.Paint.Style.Fill);

				// The gradient runs from bottom-left (Color1) to top-right (Color2), and Clamp
				// repeats the end colours beyond that span.
				plotPaintStroke.SetShader(new global::Android.Graphics.LinearGradient(rect.Left * DPIScaleFactor, rect.Bottom * DPIScaleFactor, rect.Right * DPIScaleFactor, rect.Top * DPIScaleFactor, new global::Android.Graphics.Color(AndroidResources.Gradients[gradient].Item1.Color1.R, AndroidResources.Gradients[gradient].Item1.Color1.G, AndroidResources.Gradients[gradient].Item1.Color1.B), new global::Android.Graphics.Color(AndroidResources.Gradients[gradient].Item1.Color2.R, AndroidResources.Gradients[gradient].Item1.Color2.G, AndroidResources.Gradients[gradient].Item1.Color2.B), global::Android.Graphics.Shader.TileMode.Clamp));

				AndroidResources.Gradients[gradient] = new Tuple<GradientWrapper, global::Android.Graphics.Paint>(AndroidResources.Gradients[gradient].Item1, plotPaintStroke);
			}

			// Draw gradient.
			global::Android.Graphics.Paint plotPen = AndroidResources.Gradients[gradient].Item2;
			// The rectangle is scaled from dp to pixels; for example, Left 10 at a factor of 2.0
			// becomes 20.
			global::Android.Graphics.RectF drawRect = new global::Android.Graphics.RectF(rect.Left * DPIScaleFactor, rect.Top * DPIScaleFactor, rect.Right * DPIScaleFactor, rect.Bottom * DPIScaleFactor);
			this.UIControl.PlotCanvas.DrawRect(drawRect, plotPen);
		}

		/// <inheritdoc/>
		public override void DrawLine(PointF start, PointF end, PlotPens pen)
		{
            // A line is skipped only when neither rounded endpoint lies inside Size. A line that
            // crosses the area with both ends outside is therefore not drawn.
            if (this.Size.Contains(new Point(Convert.ToInt32(Math.Round(start.X)), Convert.ToInt32(Math.Round(start.Y)))) || this.Size.Contains(new Point(Convert.ToInt32(Math.Round(end.X)), Convert.ToInt32(Math.Round(end.Y)))))
			{
				global::Android.Graphics.Paint plotPen = AndroidResources.PlotPens[pen];
				this.UIControl.PlotCanvas.DrawLine(start.X * DPIScaleFactor, start.Y * DPIScaleFactor, end.X * DPIScaleFactor, end.Y * DPIScaleFactor, plotPen);
			}
		}

		/// <inheritdoc/>
		public override void DrawLine(PointF start, PointF end, PlotColors color)
		{
            if (this.Size.Contains(new Point(Convert.ToInt32(Math.Round(start.X)), Convert.ToInt32(Math.Round(start.Y)))) || this.Size.Contains(new Point(Convert.ToInt32(Math.Round(end.X)), Convert.ToInt32(Math.Round(end.Y)))))
			{
				// The shared default paint is mutated here, so its colour stays changed for every
				// later user of PlotPens.Default.
				global::Android.Graphics.Paint plotPen = AndroidResources.PlotPens[PlotPens.Default];
				plotPen.Color = new global::Android.Graphics.Color(AndroidResources.PlotColors[color].ToArgb());
				this.UIControl.PlotCanvas.DrawLine(start.X * DPIScaleFactor, start.Y * DPIScaleFactor, end.X * DPIScaleFactor, end.Y * DPIScaleFactor, plotPen);
			}
		}

		/// <inheritdoc/>
		public override void DrawRectangle(RectangleF rectangle, PlotPens pen, bool fill = false)
		{
            global::Android.Graphics.RectF rect = new global::Android.Graphics.RectF(rectangle.Left * DPIScaleFactor, rectangle.Top * DPIScaleFactor, rectangle.Right * DPIScaleFactor, rectangle.Bottom * DPIScaleFactor);
			// The cached paint's style is changed in place, so the fill or stroke setting persists
			// into later draws with the same pen.
			global::Android.Graphics.Paint plotPen = AndroidResources.PlotPens[pen];

			if (fill)
			{
				plotPen.SetStyle(global::Android.Graphics.Paint.Style.Fill);
			}
			else
			{
				plotPen.SetStyle(global::Android.Graphics.Paint.Style.Stroke);
			}

			this.UIControl.PlotCanvas.DrawRect(rect, plotPen);
		}

		/// <inheritdoc/>
		public override void DrawRectangle(RectangleF rectangle, PlotColors color, bool fill = false)
		{
            global::Android.Graphics.RectF rect = new global::Android.Graphics.RectF(rectangle.Left * DPIScaleFactor, rectangle.Top * DPIScaleFactor, rectangle.Right * DPIScaleFactor, rectangle.Bottom * DPIScaleFactor);
			global::Android.Graphics.Paint plotPen = AndroidResources.PlotPens[PlotPens.Default];

			if (fill)
			{
				plotPen.SetStyle(global::Android.Graphics.Paint.Style.Fill);
			}
			else
			{
				plotPen.SetStyle(global::Android.Graphics.Paint.Style.Stroke);
			}

			plotPen.Color = new global::Android.Graphics.Color(AndroidResources.PlotColors[color].ToArgb());
			this.UIControl.PlotCanvas.DrawRect(rect, plotPen);
		}

        public override void DrawEllipse(RectangleF rectangle, PlotPens pen, bool fill = false)
        {
            global::Android.Graphics.RectF rect = new global::Android.Graphics.RectF(rectangle.Left * DPIScaleFactor, rectangle.Top * DPIScaleFactor, rectangle.Right * DPIScaleFactor, rectangle.Bottom * DPIScaleFactor);
            global::Android.Graphics.Paint plotPen = AndroidResources.PlotPens[pen];

            if (fill)
            {
                plotPen.SetStyle(global::Android.Graphics.Paint.Style.Fill);
            }
            else
            {
                plotPen.SetStyle(global::Android.Graphics.Paint.Style.Stroke);
            }

            this.UIControl.PlotCanvas.DrawOval(rect, plotPen);
        }

        public override void DrawEllipse(RectangleF rectangle, PlotColors color, bool fill = false)
        {
            global::Android.Graphics.RectF rect = new global::Android.Graphics.RectF(rectangle.Left * DPIScaleFactor, rectangle.Top * DPIScaleFactor, rectangle.Right * DPIScaleFactor, rectangle.Bottom * DPIScaleFactor);
            global::Android.Graphics.Paint plotPen = AndroidResources.PlotPens[PlotPens.Default];

            if (fill)
            {
                plotPen.SetStyle(global::Android.Graphics.Paint.Style.Fill);
            }
            else
            {
                plotPen.SetStyle(global::Android.Graphics.Paint.Style.Stroke);
            }

            plotPen.Color = new global::Android.Graphics.Color(AndroidResources.PlotColors[color].ToArgb());
            this.UIControl.PlotCanvas.DrawOval(rect, plotPen);
        }


        /// <inheritdoc/>
        public override void DrawString(string s, PointF point, PlotFonts font)
		{
			// Coordinates are given in dp and scaled to pixels; the paint size is used exactly as
			// cached.
			global::Android.Graphics.Paint plotFont = AndroidResources.PlotFonts[font];

			// Always use invariant format for numbers
			s = s.ToString(System.Globalization.CultureInfo.InvariantCulture);

			this.UIControl.PlotCanvas.DrawText(s, point.X * DPIScaleFactor, point.Y * DPIScaleFactor, plotFont);
		}

		/// <summary>
		/// Writes the text in the rectangle: from its left edge, with the text's top at its top.
		/// </summary>
		public override void DrawString(string s, RectangleF rectangle, PlotFonts font)
		{
			DrawString(s, new PointF(rectangle.Left, rectangle.Top + MeasureString(s, font).Height), font);
		}

		/// <inheritdoc/>
		public override Size MeasureString(string s, PlotFonts font)
		{
			// Always use invariant format for numbers
			s = s.ToString(System.Globalization.CultureInfo.InvariantCulture);

			global::Android.Graphics.Paint plotFont = AndroidResources.PlotFonts[font];

			// Get the bounds of some text
			var bounds = new global::Android.Graphics.Rect();
			plotFont.GetTextBounds(s, 0, s.Length, bounds);

            // The pixel bounds are converted back to dp, and the next step rounds each up, so 21
            // px at a factor of 2.0 gives 10.5, which becomes 11.
            float height = (bounds.Height() / DPIScaleFactor);
            float width = (bounds.Width() / DPIScaleFactor);

            Size stringSize = new Size(Convert.ToInt32(Math.Ceiling(width)),
                                       Convert.ToInt32(Math.Ceiling(height)));

            //Deal with subscript returns
            if(s.Contains(((char)CharsExtension.SubscriptReturn).ToString()))
            {
                string subscriptReturn = ((char)CharsExtension.SubscriptReturn).ToString();

                // The line count is one more than the number of SubscriptReturn characters.
                int returnCount = ( s.Length - s.Replace(subscriptReturn, string.Empty).Length) / subscriptReturn.Length + 1;

                /* The heights between lines is additive based on the amount of returns between lines */
                stringSize.Height = Convert.ToInt32(Math.Round(stringSize.Height * returnCount + (stringSize.Height * 0.2*(returnCount-1))));

                //Find the longest substring, using the previous lineheight calculation to scale, and determine our total width
                string[] stringList = s.Replace('~', '-').Replace(((char) CharsExtension.SubscriptReturn).ToString(), ((char) CharsExtension.Return).ToString()).Split((char) CharsExtension.Return);
                // The width is reset so that only the widest piece found by the loop determines
                // it.
                stringSize.Width = 0;

                foreach (string ss in stringList)
                {
                    plotFont.GetTextBounds(ss, 0, ss.Length, bounds);
                    if (Convert.ToInt32(Math.Round((bounds.Width() / DPIScaleFactor))) > stringSize.Width)
                        stringSize.Width = Convert.ToInt32(Math.Round((bounds.Width() / DPIScaleFactor)));
                }
            }

            return stringSize;
		}
		#endregion
	}
}
