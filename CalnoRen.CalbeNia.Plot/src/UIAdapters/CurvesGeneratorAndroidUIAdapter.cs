/*
 * Renders a curves plot on Android in two layers. Methods whose names end in CurvesCanvas draw
 * onto an oversized off-screen bitmap, while DrawSymbol, DrawLines and DrawEllipse draw straight
 * onto the plot canvas. The oversized bitmap is DirectCanvasWidthHeightFactor times the view in
 * each direction, and every curves-canvas coordinate is shifted by the DirectCanvasZeroPoint
 * margins so the normal view sits in its middle. RenderCanvas cuts the plot-area window out of
 * that bitmap, either moved by the pan offsets or stretched around ScaleLocation while scaling,
 * and then draws it over BufferedBitmap on the UI thread. ClearCanvas rebuilds the bitmap and its
 * canvas unless panning or scaling is active, so renders during those modes keep reusing the same
 * content. When the device runs out of memory, the factor is lowered in steps of 0.5 and the work
 * is retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using System.Drawing;
using CalnoRen.Plottables;
using static CalnoRen.Plottables.VisualSettings;
using CalnoRen.CalbeNia.Plot.UIAdapter;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using System.Globalization;
using Bitmap = Android.Graphics.Bitmap;
using PointF = System.Drawing.PointF;

namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    /// <summary>
    /// Extends the shared Android adapter with the curves drawing surface.
    /// CurvesGeneratorAndroidAdapterUIControl supplies the canvases and bitmaps that all methods
    /// here draw on, and PlotGenerator is the ICurvesGenerator set in Init.
    /// </summary>
    public class CurvesGeneratorAndroidUIAdapter : PlotGeneratorAndroidUIAdapter<CurvesGeneratorAndroidAdapterUIControl, ICurvesGenerator>, ICurvesGeneratorAndroidUIAdapter, IPlotGeneratorAndroidUIAdapter, ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Size multiplier of the off-screen curves bitmap relative to the view. It starts at 3 and
        /// is only lowered, by 0.5 at a time, when bitmap creation hits an out-of-memory error. It
        /// can fall to 1, and the next failure after that throws.
        /// </summary>
        private float _DirectCanvasWidthHeightFactor = 3;

        /// <summary>
        /// Left margin of the view inside the oversized bitmap, in unscaled units: half the extra
        /// width. For a view 400 wide and factor 3 it is (1200 - 400) / 2 = 400; callers multiply
        /// it by DPIScaleFactor to get pixels.
        /// </summary>
        private float DirectCanvasZeroPointX
        {
            get
            {
                return (DirectCanvasWidthHeightFactor * UIControl.CanvasSize.Width - UIControl.CanvasSize.Width) / 2;
            }
        }

        /// <summary>
        /// Same as the X margin but for height: a view 300 high with factor 3 gives (900 - 300) / 2
        /// = 300.
        /// </summary>
        private float DirectCanvasZeroPointY
        {
            get
            {
                return (DirectCanvasWidthHeightFactor * UIControl.CanvasSize.Height - UIControl.CanvasSize.Height) / 2;
            }
        }

        /// <summary>
        /// A change takes effect in the zero points at once, but the bitmap size only changes at
        /// the next ClearCanvas.
        /// </summary>
        public float DirectCanvasWidthHeightFactor
        {
            get
            {
                return _DirectCanvasWidthHeightFactor;
            }
            set
            {
                _DirectCanvasWidthHeightFactor = value;
            }
        }

        /// <summary>
        /// Width reserved to the right of the plot area. With curve icons the icon width replaces
        /// the settable base value, and a secondary Y axis adds four axis-name label heights on
        /// top. The setter only writes the base value, so a value set while RightAxisHasCurveIcons
        /// is true has no effect until the icons are turned off.
        /// </summary>
        public override int RightAxisOffset
        {
            get
            {
                if (!PlotGenerator.DrawSecondaryYAxis)
                {
                    return RightAxisHasCurveIcons ? _RightAxisOffsetWithCurveIcons : _RightAxisOffset;
                }
                else
                {
                    // Example: with icons on and default sizes the base is 90; a label height of
                    // 15 adds 4 × 15, giving 150.
                    return (RightAxisHasCurveIcons ? _RightAxisOffsetWithCurveIcons : _RightAxisOffset) + 4 * GetAxisNameLabelHeight(PlotGenerator.YAxisRight);
                }
                    
            }
            set
            {
                _RightAxisOffset = value;
            }
        }

        /// <summary>
        /// Base right offset, initialised from the Android plot settings.
        /// </summary>
        private int _RightAxisOffset = PlotSettingsAndroid.RightAxisOffset;
        /// <summary>
        /// Icon size plus a margin on both sides: 50 + 2 × 20 = 90 with the defaults.
        /// </summary>
        private int _RightAxisOffsetWithCurveIcons
        {
            get
            {
                return CurveIconWidthHeight + CurveIconMargin * 2;
            }
        }

        public bool RightAxisHasCurveIcons = false;
 
        /// <summary>
        /// Icon size multiplied by DPIScaleFactor and rounded up, e.g. 50 × 1.5 = 75. The margin
        /// below works the same way (20 × 1.5 = 30).
        /// </summary>
        public int CurveIconWidthHeightInDIP
        {
            get
            {
                return Convert.ToInt32(Math.Ceiling(CurveIconWidthHeight * DPIScaleFactor));
            }
        }

        public int CurveIconMarginInDIP
        {
            get
            {
                return Convert.ToInt32(Math.Ceiling(CurveIconMargin * DPIScaleFactor));
            }
        }               

        /// <summary>
        /// Unscaled icon size and margin. They also feed _RightAxisOffsetWithCurveIcons, so
        /// changing them widens or narrows the right axis area.
        /// </summary>
        public int CurveIconWidthHeight = 50;
        public int CurveIconMargin = 20;

        public CurvesGeneratorAndroidUIAdapter(Activity parentActivity, float dPIScaleFactor) : base(parentActivity, dPIScaleFactor) { }

        #region compensation for curvesgenerator

        /// <summary>
        /// Fixed to true. Panning and scaling are done in RenderCanvas by moving or stretching a
        /// window over the prepared curves bitmap.
        /// </summary>
        public bool OverridesCurvesGeneratorScalingAndOrPanning { get { return true; } }

        /// <summary>
        /// While either flag is set, ClearCanvas keeps the current curves bitmap and RenderCanvas
        /// reuses it. IsScaling selects the stretching branch over the panning branch.
        /// </summary>
        public bool IsPanning { get; set; } = false;
        public bool IsScaling { get; set; } = false;

        /// <summary>
        /// Pan distance in unscaled units, multiplied by DPIScaleFactor in RenderCanvas. Positive
        /// values move the source window left and up, so the curves appear shifted right and down.
        /// </summary>
        public int CurvePanOffsetLeft { get; set; } = 0;
        public int CurvePanOffsetTop { get; set; } = 0;

        /// <summary>
        /// Per-render zoom step, multiplied into the cumulative NewXAxisBottomScaleFactor (or
        /// NewYAxisLeftScaleFactor) on each scaling render.
        /// </summary>
        public double XAxisBottomScaleFactor { get; set; } = 0;
        public double YAxisLeftScaleFactor { get; set; } = 0;

        /// <summary>
        /// View point, in unscaled units, around which scaling happens. RenderCanvas mirrors it
        /// against the view size unless the bottom axis is descending.
        /// </summary>
        public PointF ScaleLocation { get; set; } = new PointF();

        #endregion compensation for curvesgenerator

        /// <summary>
        /// Builds a new UI control bound to this adapter, then the thread manager around that
        /// control, so UIControl must be assigned first.
        /// </summary>
        public override void Init(ICurvesGenerator plotGenerator, CurvesGeneratorAndroidAdapterUIControl uIControl = null)
        {
            UIControl = new CurvesGeneratorAndroidAdapterUIControl(this);

            PlotGenerator = plotGenerator;

            ThreadManager = new PlotGeneratorAndroidUIAdapterThreadManager(UIControl);
        }

        /// <summary>
        /// The curves bitmap is replaced only outside panning and scaling, because RenderCanvas
        /// crops from it during those modes and needs the content drawn before they began.
        /// </summary>
        public override void ClearCanvas()
        {
            if (!IsPanning && !IsScaling)
            {
                // Frees the old pixels before allocating the replacement, so both never have to
                // fit in memory together.
                UIControl.BufferedBitmapForCurves.Recycle();

                bool reRun = true;

                while(reRun == true)
                {
                    try
                    {
                        // Pixel size is view × DPIScaleFactor × factor. A 400 × 300 view at scale
                        // 2 with factor 3 gives 2400 × 1800 ARGB_8888 pixels, about 17 MB.
                        UIControl.BufferedBitmapForCurves = Bitmap.CreateBitmap(Convert.ToInt32(Math.Round(UIControl.CanvasSize.Width * DPIScaleFactor * DirectCanvasWidthHeightFactor)), Convert.ToInt32(Math.Round(UIControl.CanvasSize.Height * DPIScaleFactor * DirectCanvasWidthHeightFactor)), Bitmap.Config.Argb8888);
                        // The old canvas is tied to the recycled bitmap, so a new one is made on
                        // the new buffer; all CurvesCanvas drawing goes through it.
                        UIControl.CurvesCanvas.Dispose();
                        UIControl.CurvesCanvas = new Canvas(UIControl.BufferedBitmapForCurves);
                        reRun = false;
                    }
                    catch(Java.Lang.OutOfMemoryError)
                    {
                        // Retries with a smaller bitmap at factors 3, 2.5, 2, 1.5 and finally 1; a
                        // failure at 1 throws.
                        if (DirectCanvasWidthHeightFactor >= 1.5)
                        {
                            DirectCanvasWidthHeightFactor = DirectCanvasWidthHeightFactor - 0.5f;
                        }
                        else
                        {
                            throw new Exception("Device declines creation of bitmap of needed size.");
                        }
                    }
                }
            }

            // The base reset runs whether or not the curves bitmap was rebuilt.
            base.ClearCanvas();
        }

        /// <summary>
        /// Cumulative zoom: each scaling render multiplies in the per-render factor, so two steps
        /// of 1.1 give 1.21. Nothing in this class resets these values to 1.
        /// </summary>
        public double NewXAxisBottomScaleFactor { get; set; } = 1;
        public double NewYAxisLeftScaleFactor { get; set; } = 1;

        /// <summary>
        /// Computes the visible part of the curves bitmap on the calling thread, then posts it to
        /// the UI thread to be drawn. All positions are in pixels, because view sizes and offsets
        /// are multiplied by DPIScaleFactor. The plot-area offsets are declared outside the loop
        /// because the UI-thread lambda uses them as the destination.
        /// </summary>
        public override void RenderCanvas()
        {
            Bitmap bitmapCrop = null;

            Bitmap renderingBitmap = null;

            float plotAreaOffsetLeft = LeftAxisOffset * DPIScaleFactor;
            float plotAreaOffsetRight = RightAxisOffset * DPIScaleFactor;
            float plotAreaOffsetTop = TopAxisOffset * DPIScaleFactor;
            float plotAreaOffsetBottom = BottomAxisOffset * DPIScaleFactor;

            double sourcePanelDrawWidth;
            int xCrop;

            double sourcePanelDrawHeight;
            int yCrop;

            float canvasWidth;
            float canvasHeight;

            // Destination shift inside the plot area, used when the source window is clipped at
            // the bitmap's left or top edge.
            int xCurvesOffset = 0;
            int yCurvesOffset = 0;

            bool reRun = true;

            // Repeats the whole calculation after an out-of-memory error with the lowered factor,
            // which also moves the zero points.
            while (reRun)
            {
                try
                {
                    // Frees bitmaps left over from a failed previous try before allocating again.
                    if (bitmapCrop != null)
                    {
                        bitmapCrop.Recycle();
                        bitmapCrop.Dispose();
                    }

                    bitmapCrop = null;

                    if (renderingBitmap != null)
                    {
                        renderingBitmap.Recycle();
                        renderingBitmap.Dispose();
                    }

                    renderingBitmap = null;

                    canvasWidth = UIControl.CanvasSize.Width * DPIScaleFactor;
                    canvasHeight = UIControl.CanvasSize.Height * DPIScaleFactor;

                    plotAreaOffsetLeft = LeftAxisOffset * DPIScaleFactor;
                    plotAreaOffsetRight = RightAxisOffset * DPIScaleFactor;
                    plotAreaOffsetTop = TopAxisOffset * DPIScaleFactor;
                    plotAreaOffsetBottom = BottomAxisOffset * DPIScaleFactor;

                    // Plot area size in pixels: the view minus the left and right (or top and
                    // bottom) axis offsets. An 800 px wide view with 100 px on each side gives
                    // 600.
                    float sourcePanelDrawWidthMax = canvasWidth - plotAreaOffsetLeft - plotAreaOffsetRight;
                    float sourcePanelDrawHeightMax = canvasHeight - plotAreaOffsetTop - plotAreaOffsetBottom;


                    float basePointX;

                    // The scale location is mirrored against the view size for any bottom-axis
                    // direction other than Descending, and used as given for a descending one.
                    if (PlotGenerator.XAxisBottom.Direction != CurveDirection.Descending)
                    {
                        basePointX = (UIControl.CanvasSize.Width - ScaleLocation.X) * DPIScaleFactor;
                    }
                    else
                    {
                        basePointX = ScaleLocation.X * DPIScaleFactor;
                    }


                    float basePointY;

                    // The vertical base point uses the same bottom-axis direction test.
                    if (PlotGenerator.XAxisBottom.Direction != CurveDirection.Descending)
                    {
                        basePointY = (UIControl.CanvasSize.Height - ScaleLocation.Y) * DPIScaleFactor;
                    }
                    else
                    {
                        basePointY = ScaleLocation.Y * DPIScaleFactor;
                    }

                    // Target output size: the full plot area, reduced later when the source window
                    // is clipped.
                    xCrop = Convert.ToInt32(Math.Round(sourcePanelDrawWidthMax));

                    yCrop = Convert.ToInt32(Math.Round(sourcePanelDrawHeightMax));

                    // Zero-point margins in pixels, i.e. where the view's top-left corner lies
                    // inside the oversized bitmap.
                    float new_cx = DirectCanvasZeroPointX * DPIScaleFactor;
                    float new_cy = DirectCanvasZeroPointY * DPIScaleFactor;

                    xCurvesOffset = 0;
                    yCurvesOffset = 0;

                    if (IsScaling)
                    {
                        NewXAxisBottomScaleFactor = NewXAxisBottomScaleFactor * XAxisBottomScaleFactor;
                        NewYAxisLeftScaleFactor = NewYAxisLeftScaleFactor * YAxisLeftScaleFactor;

                        // Zooming in by 2 halves the source width, so 600 px of plot area are
                        // filled from 300 px of bitmap.
                        sourcePanelDrawWidth = sourcePanelDrawWidthMax * (1 / NewXAxisBottomScaleFactor);
                        // Fraction of the plot area left of the base point, used to keep that
                        // point fixed while zooming.
                        float xScalePart = (basePointX - plotAreaOffsetLeft) / (canvasWidth - plotAreaOffsetLeft - plotAreaOffsetRight);

                        // Worked case: a view 400 wide at scale 2 and factor 3 gives new_cx 800.
                        // With left offset 100, plot width 600, base point 400 and zoom 2,
                        // xScalePart is 0.5 and xStart is 800 + 400 - 150 = 1050. The source then
                        // spans 1050 to 1350, centred on 1200 like the unzoomed plot area from 900
                        // to 1500.
                        int xStart = Convert.ToInt32(Math.Round(new_cx + basePointX - sourcePanelDrawWidth * xScalePart));

                        // The part of the window left of the bitmap is dropped. The source loses
                        // |xStart| pixels, the output loses that many times the zoom, and the
                        // remaining image is shifted right by the same amount so it stays aligned.
                        if (xStart < 0)
                        {
                            xCurvesOffset = xCurvesOffset + Convert.ToInt32(Math.Round((Math.Abs(xStart) * NewXAxisBottomScaleFactor)));
                            xCrop = xCrop - Convert.ToInt32(Math.Round((Math.Abs(xStart) * NewXAxisBottomScaleFactor)));

                            sourcePanelDrawWidth = sourcePanelDrawWidth - Math.Abs(xStart);

                            xStart = 0;
                        }

                        // Trims any part of the window past the bitmap's right edge, whose width
                        // is view width × factor, and shrinks the output by the zoomed overlap.
                        if ((xStart + sourcePanelDrawWidth) > (canvasWidth * DirectCanvasWidthHeightFactor))
                        {
                            double widthOverlap = xStart + sourcePanelDrawWidth - canvasWidth * DirectCanvasWidthHeightFactor;
                            sourcePanelDrawWidth = sourcePanelDrawWidth - widthOverlap;

                            xCrop = xCrop - Convert.ToInt32(Math.Round(widthOverlap * NewXAxisBottomScaleFactor));
                        }

                        // Vertical handling mirrors the horizontal steps above.
                        sourcePanelDrawHeight = sourcePanelDrawHeightMax * (1 / NewYAxisLeftScaleFactor);
                        float yScalePart = (basePointY - plotAreaOffsetTop) / (canvasHeight - plotAreaOffsetTop - plotAreaOffsetBottom);

                        int yStart = Convert.ToInt32(Math.Round(new_cy + basePointY - sourcePanelDrawHeight * yScalePart));

                        if (yStart < 0)
                        {
                            yCurvesOffset = yCurvesOffset + Convert.ToInt32(Math.Round((Math.Abs(yStart) * NewYAxisLeftScaleFactor)));
                            yCrop = yCrop - Convert.ToInt32(Math.Round((Math.Abs(yStart) * NewYAxisLeftScaleFactor)));

                            sourcePanelDrawHeight = sourcePanelDrawHeight - Math.Abs(yStart);

                            yStart = 0;
                        }

                        if ((yStart + sourcePanelDrawHeight) > (canvasHeight * DirectCanvasWidthHeightFactor))
                        {
                            double heightOverlap = yStart + sourcePanelDrawHeight - canvasHeight * DirectCanvasWidthHeightFactor;
                            sourcePanelDrawHeight = sourcePanelDrawHeight - heightOverlap;

                            yCrop = yCrop - Convert.ToInt32(Math.Round(heightOverlap * NewYAxisLeftScaleFactor));
                        }


                        // Cuts the window and stretches it to the output size; the intermediate
                        // crop is freed at once.
                        bitmapCrop = Bitmap.CreateBitmap(UIControl.BufferedBitmapForCurves, xStart, yStart, Convert.ToInt32(Math.Round(sourcePanelDrawWidth)), Convert.ToInt32(Math.Round(sourcePanelDrawHeight)));
                        renderingBitmap = ResizeBitmap(bitmapCrop, xCrop, yCrop);
                        bitmapCrop.Recycle();
                        bitmapCrop.Dispose();
                    }
                    else
                    {
                        // Panning branch: the window is the plot area at the zero point, moved by
                        // the pan offset. With no pan it starts at new_cx plus the left offset,
                        // e.g. 800 + 100 = 900.
                        float homeX = CurvePanOffsetLeft * DPIScaleFactor;
                        float homeY = CurvePanOffsetTop * DPIScaleFactor;

                        int xStart;
                        int yStart;

                        xStart = Convert.ToInt32(Math.Round(new_cx - homeX + plotAreaOffsetLeft));
                        yStart = Convert.ToInt32(Math.Round(new_cy - homeY + plotAreaOffsetTop));

                        // Clamping to the bitmap size makes the remaining width zero, so nothing
                        // is cut below.
                        if (xStart > UIControl.BufferedBitmapForCurves.Width)
                        {
                            xStart = UIControl.BufferedBitmapForCurves.Width;
                        } 

                        if (yStart > UIControl.BufferedBitmapForCurves.Height)
                        {
                            yStart = UIControl.BufferedBitmapForCurves.Height;
                        }

                        float actualSourcePanelDrawWidth = sourcePanelDrawWidthMax;
                        // A window starting left of the bitmap loses the overhang, and the image
                        // is drawn that much further right. For example, xStart -100 with width
                        // 600 leaves 500 px, drawn at offset 100.
                        if(xStart < 0)
                        {
                            actualSourcePanelDrawWidth = actualSourcePanelDrawWidth + xStart;
                            xCurvesOffset = -xStart;
                            xStart = 0;                                        
                        }
                        else if((actualSourcePanelDrawWidth + xStart) > UIControl.BufferedBitmapForCurves.Width)
                        {
                            actualSourcePanelDrawWidth = UIControl.BufferedBitmapForCurves.Width - xStart;
                        }

                        float actualSourcePanelDrawHeight = sourcePanelDrawHeightMax;
                        if(yStart < 0)
                        {
                            actualSourcePanelDrawHeight = actualSourcePanelDrawHeight + yStart;
                            yCurvesOffset = -yStart;
                            yStart = 0;
                        }
                        else if((actualSourcePanelDrawHeight + yStart) > UIControl.BufferedBitmapForCurves.Height)
                        {
                            actualSourcePanelDrawHeight = UIControl.BufferedBitmapForCurves.Height - yStart;
                        }
                

                        // When the pan moves the window fully off the bitmap, no curves image is
                        // made and only the background bitmap is drawn.
                        if(actualSourcePanelDrawWidth > 0 && actualSourcePanelDrawHeight > 0)
                        {
                            renderingBitmap = Bitmap.CreateBitmap(UIControl.BufferedBitmapForCurves, xStart, yStart, Convert.ToInt32(Math.Round(actualSourcePanelDrawWidth)), Convert.ToInt32(Math.Round(actualSourcePanelDrawHeight)));
                        }
                    }

                    reRun = false;
                }
                catch (Java.Lang.OutOfMemoryError)
                {
                    // Same stepwise reduction as in ClearCanvas; the existing curves bitmap is not
                    // rebuilt here.
                    if (DirectCanvasWidthHeightFactor >= 1.5)
                    {
                        DirectCanvasWidthHeightFactor = DirectCanvasWidthHeightFactor - 0.5f;
                    }
                    else
                    {
                        throw new Exception("Device declines creation of bitmap of needed size.");
                    }
                }
            }

            // Marks rendering as busy before posting. The UI-thread action clears the flag after
            // drawing, so it stays set until the frame is posted.
            lock (ThreadManager.IsRenderingLock)
            {
                ThreadManager.IsRendering = true;
            }

            // Drawing happens on the UI thread, and the captured bitmap and offsets are those from
            // the final loop pass.
            ParentActivity.RunOnUiThread(() => 
            {
                // Locking the control serialises this drawing with any other code that locks the
                // same object.
                lock (UIControl)
                {
                    using (Canvas canvas = UIControl.LockCanvas())
                    {
                        try
                        {
                            if (canvas != null)
                            {
                                // Draws the background first, then the curves window on top at the
                                // plot-area origin plus any clipping shift.
                                canvas.DrawBitmap(UIControl.BufferedBitmap, 0.0f, 0.0f, null);

                                if (renderingBitmap != null)
                                {
                                    canvas.DrawBitmap(renderingBitmap, plotAreaOffsetLeft + xCurvesOffset, plotAreaOffsetTop + yCurvesOffset, null);
                                    // The rendering bitmap is used once and freed in both
                                    // branches, even when no canvas could be locked.
                                    renderingBitmap.Recycle();
                                    renderingBitmap.Dispose();
                                }
                            }
                            else
                            {
                                if (renderingBitmap != null)
                                {
                                    renderingBitmap.Recycle();
                                    renderingBitmap.Dispose();
                                }
                            }
                        } 
                        finally
                        {
                            // Posting in the finally block releases the surface even if drawing
                            // throws.
                            UIControl.UnlockCanvasAndPost(canvas);
                        }
                    }
                }


            
                lock (ThreadManager.IsRenderingLock)
                {
                    ThreadManager.IsRendering = false;
                }            
            });
        }

        /// <summary>
        /// Scales a bitmap to an exact pixel size with a scale matrix and no filtering. For
        /// example, 300 × 225 to 600 × 450 gives scale factors of 2 and 2.
        /// </summary>
        private Bitmap ResizeBitmap(Bitmap bm, int newWidth, int newHeight)
        {
            int width = bm.Width;
            int height = bm.Height;
            Matrix matrix;
            float scaleWidth = ((float)newWidth) / width;
            float scaleHeight = ((float)newHeight) / height;

            matrix = new Matrix();
            matrix.PostScale(scaleWidth, scaleHeight);
            return Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
        }

        #region Symbols

        /// <summary>
        /// Lazy cache of rendered symbols, keyed by shape and then by colour, so each pair is drawn
        /// once. Only these four shapes have entries, and any other Symbol value makes the
        /// dictionary lookup throw. Cached bitmaps keep the size they were created with.
        /// </summary>
        private Dictionary<Symbol, List<Tuple<Bitmap, CurveColors>>> symbolBitmaps = new Dictionary<Symbol, List<Tuple<Bitmap, CurveColors>>>()
        {
            { Symbol.Circle, new List<Tuple<Bitmap, CurveColors>>() },
            { Symbol.Diamond, new List<Tuple<Bitmap, CurveColors>>() },
            { Symbol.Square, new List<Tuple<Bitmap, CurveColors>>() },
            { Symbol.Triangle, new List<Tuple<Bitmap, CurveColors>>() }
        };

        /// <summary>
        /// Symbol edge in unscaled units; 12 at scale 2 gives 24 px.
        /// </summary>
        private int SymbolSize = 12;

        public void DrawSymbol(PointF start, Symbol symbol, CurveColors color)
        {
            // PointF is a struct, so scaling start changes only the local copy.
            start.X = start.X * DPIScaleFactor;
            start.Y = start.Y * DPIScaleFactor;

            int symbolSize = Convert.ToInt32(Math.Ceiling(SymbolSize * DPIScaleFactor));

            Bitmap symbolBitmap = null;

            // Linear search of the cache for this colour. A miss leaves symbolBitmap null, which
            // triggers drawing below.
            foreach(var bm in symbolBitmaps[symbol])
            {
                if(bm.Item2 == color)
                {
                    symbolBitmap = bm.Item1;
                }
            }

            if (symbolBitmap == null)
            {
                Canvas c = new Canvas();

                RectF r = new RectF(0, 0, symbolSize, symbolSize);

                Paint p = new Paint();
                p.SetStyle(Paint.Style.Fill);
                p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color].ToArgb());

                symbolBitmap = Bitmap.CreateBitmap(symbolSize, symbolSize, Bitmap.Config.Argb8888);
                c.SetBitmap(symbolBitmap);

                switch (symbol)
                {
                    case Symbol.Circle:                    
                        // Uses integer halves, so an odd size such as 33 gives a centre and radius
                        // of 16.
                        c.DrawCircle(symbolSize / 2, symbolSize / 2, symbolSize / 2, p);
                        symbolBitmaps[symbol].Add(new Tuple<Bitmap, CurveColors>(symbolBitmap, color));

                        break;


                    case Symbol.Diamond:
                        Path diamond = new Path();

                        diamond.SetFillType(Path.FillType.EvenOdd);

                        // The diamond touches the midpoints of the four edges.
                        diamond.MoveTo(symbolSize / 2, 0);
                        diamond.LineTo(symbolSize, symbolSize / 2);
                        diamond.LineTo(symbolSize / 2, symbolSize);
                        diamond.LineTo(0, symbolSize / 2);

                        diamond.Close();

                        c.DrawPath(diamond, p);

                        symbolBitmaps[symbol].Add(new Tuple<Bitmap, CurveColors>(symbolBitmap, color));

                        break;

                    case Symbol.Square:
                        c.DrawRect(r, p);

                        symbolBitmaps[symbol].Add(new Tuple<Bitmap, CurveColors>(symbolBitmap, color));

                        break;

                    case Symbol.Triangle:
                        Path triangle = new Path();

                        triangle.SetFillType(Path.FillType.EvenOdd);
                        // The triangle points up: apex at top centre, base along the bottom edge.
                        triangle.MoveTo(symbolSize / 2, 0);
                        triangle.LineTo(symbolSize, symbolSize);
                        triangle.LineTo(0, symbolSize);
                        triangle.Close();

                        c.DrawPath(triangle, p);

                        symbolBitmaps[symbol].Add(new Tuple<Bitmap, CurveColors>(symbolBitmap, color));

                        break;
                }
            }

            // Draws on the plot canvas, not the curves bitmap, centred on the point by subtracting
            // half the size; the coordinates are not shifted by the zero point.
            UIControl.PlotCanvas.DrawBitmap(symbolBitmap, start.X - symbolSize / 2, start.Y - symbolSize / 2, AndroidResources.PlotPens[PlotPens.Default]);

            return;
        }

        #endregion Symbols


        /// <summary>
        /// Draws a polyline straight onto the plot canvas. Canvas.DrawLines takes four floats per
        /// segment, so each inner point is written twice: 3 points give 8 floats and 2 segments.
        /// Fewer than 2 points give an empty array and no line. The colour is set on the shared
        /// PolygonPen and stays on it after the call.
        /// </summary>
        public void DrawLines(List<PointF> points, CurveColors color)
        {

            Paint p = AndroidResources.CurvePens[CurvePens.PolygonPen];
            p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color].ToArgb());

            List<float> linePoints = new List<float>();

            for (int i = 0; i < points.Count - 1; i++)
            {
                linePoints.Add(points[i].X * DPIScaleFactor);
                linePoints.Add(points[i].Y * DPIScaleFactor);

                linePoints.Add(points[i + 1].X * DPIScaleFactor);
                linePoints.Add(points[i + 1].Y * DPIScaleFactor);
            }

            UIControl.PlotCanvas.DrawLines(linePoints.ToArray(), p);
        }



        /// <summary>
        /// Draws an ellipse fitting the rectangle on the plot canvas. Style and colour are written
        /// to the shared PolygonPen; the style is set on every call, so an earlier fill setting
        /// does not carry over.
        /// </summary>
        public void DrawEllipse(RectangleF rectangle, CurveColors color, bool fill = false)
        {
            RectF r = new RectF(rectangle.Left * DPIScaleFactor, 
                                rectangle.Top * DPIScaleFactor, 
                                rectangle.Right * DPIScaleFactor, 
                                rectangle.Bottom * DPIScaleFactor);

            Paint p = AndroidResources.CurvePens[CurvePens.PolygonPen];

            if (fill)
            {
                p.SetStyle(Paint.Style.Fill);               
            }
            else
            {
                p.SetStyle(Paint.Style.Stroke);
            }
            
            p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color].ToArgb());

            UIControl.PlotCanvas.DrawOval(r, p);
        }

        /// <summary>
        /// The curve pen wins over the plot pen, and with both None nothing is drawn. Coordinates
        /// are shifted by the zero point before scaling, so (0,0) lands at the view's corner inside
        /// the oversized bitmap.
        /// </summary>
        public void DrawLineCurvesCanvas(PointF start, PointF end, CurvePens curvePen, PlotPens plotPen = PlotPens.None)
        {
            if(curvePen != CurvePens.None)
            {
                Paint pen = AndroidResources.CurvePens[curvePen];

                UIControl.CurvesCanvas.DrawLine((start.X + DirectCanvasZeroPointX) * DPIScaleFactor, (start.Y + DirectCanvasZeroPointY) * DPIScaleFactor, (end.X + DirectCanvasZeroPointX) * DPIScaleFactor, (end.Y + DirectCanvasZeroPointY) * DPIScaleFactor, pen);

                return;
            }
            else if(plotPen != PlotPens.None)
            {
                Paint pen = AndroidResources.PlotPens[plotPen];

                UIControl.CurvesCanvas.DrawLine((start.X + DirectCanvasZeroPointX) * DPIScaleFactor, (start.Y + DirectCanvasZeroPointY) * DPIScaleFactor, (end.X + DirectCanvasZeroPointX) * DPIScaleFactor, (end.Y + DirectCanvasZeroPointY) * DPIScaleFactor, pen);
            }
        }

        /// <summary>
        /// Dashes are 5 px on and 5 px off. The previous path effect is restored afterwards so the
        /// shared pen is not left dashed, while the colour change stays.
        /// </summary>
        public void DrawLineCurvesCanvas(PointF start, PointF end, CurveColors color, bool dotted = false)
        {
            Paint p = AndroidResources.CurvePens[CurvePens.PenCurveLines];
            PathEffect pOld = p.PathEffect;

            if (dotted)
            {
                p.SetPathEffect(new Android.Graphics.DashPathEffect(new float[] { 5, 5 }, 0));
            }

           
            p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color].ToArgb());

            UIControl.CurvesCanvas.DrawLine((start.X + DirectCanvasZeroPointX) * DPIScaleFactor, (start.Y + DirectCanvasZeroPointY) * DPIScaleFactor, (end.X + DirectCanvasZeroPointX) * DPIScaleFactor, (end.Y + DirectCanvasZeroPointY) * DPIScaleFactor, p);

            p.SetPathEffect(pOld);
        }

        /// <summary>
        /// Curves-canvas counterpart of DrawLines, using PenCurveLines and the zero-point shift
        /// with the same four-floats-per-segment layout.
        /// </summary>
        public void DrawLinesCurvesCanvas(List<PointF> points, CurveColors color)
        {
            Paint p = AndroidResources.CurvePens[CurvePens.PenCurveLines];
            p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color].ToArgb());

            List<float> linePoints = new List<float>();

            for (int i = 0; i < points.Count - 1; i++)
            {
                linePoints.Add((points[i].X + DirectCanvasZeroPointX) * DPIScaleFactor);
                linePoints.Add((points[i].Y + DirectCanvasZeroPointY) * DPIScaleFactor);

                linePoints.Add((points[i + 1].X + DirectCanvasZeroPointX) * DPIScaleFactor);
                linePoints.Add((points[i + 1].Y + DirectCanvasZeroPointY) * DPIScaleFactor);
            }

            UIControl.CurvesCanvas.DrawLines(linePoints.ToArray(), p);
        }

        /// <summary>
        /// The curve colour takes precedence over the plot colour; if both are None, the pen keeps
        /// the colour from its last use.
        /// </summary>
        public void DrawRectangleCurvesCanvas(RectangleF rectangle, CurveColors color1, PlotColors color2 = PlotColors.None, bool fill = false)
        {
            RectF r = new RectF((rectangle.Left + DirectCanvasZeroPointX) * DPIScaleFactor,
                                                    (rectangle.Top + DirectCanvasZeroPointY) * DPIScaleFactor,
                                                    (rectangle.Right + DirectCanvasZeroPointX) * DPIScaleFactor,
                                                    (rectangle.Bottom + DirectCanvasZeroPointY) * DPIScaleFactor);

            Paint p = AndroidResources.CurvePens[CurvePens.PolygonPen];

            if (fill)
            {
                p.SetStyle(Paint.Style.Fill);               
            }
            else
            {
                p.SetStyle(Paint.Style.Stroke);
            }

            if(color1 != CurveColors.None)
            {
                p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color1].ToArgb());
            }
            else if(color2 != PlotColors.None)
            {
                p.Color = new Android.Graphics.Color(AndroidResources.PlotColors[color2].ToArgb());
            }

            UIControl.CurvesCanvas.DrawRect(r, p);
        }

        /// <summary>
        /// Same colour and style rules as DrawRectangleCurvesCanvas, but draws an oval inside the
        /// rectangle.
        /// </summary>
        public void DrawEllipseCurvesCanvas(RectangleF rectangle, CurveColors color1, PlotColors color2 = PlotColors.None, bool fill = false)
        {
            RectF r = new RectF((rectangle.Left + DirectCanvasZeroPointX) * DPIScaleFactor,
                                            (rectangle.Top + DirectCanvasZeroPointY) * DPIScaleFactor,
                                             (rectangle.Right + DirectCanvasZeroPointX) * DPIScaleFactor,
                                            (rectangle.Bottom + DirectCanvasZeroPointY) * DPIScaleFactor);

            Paint p = AndroidResources.CurvePens[CurvePens.PolygonPen];

            if (fill)
            {
                p.SetStyle(Paint.Style.Fill);               
            }
            else
            {
                p.SetStyle(Paint.Style.Stroke);
            }

            if (color1 != CurveColors.None)
            {
                p.Color = new Android.Graphics.Color(AndroidResources.CurveColors[color1].ToArgb());
            }
            else if (color2 != PlotColors.None)
            {
                p.Color = new Android.Graphics.Color(AndroidResources.PlotColors[color2].ToArgb());
            }

            UIControl.CurvesCanvas.DrawOval(r, p);
        }

        /// <summary>
        /// Builds a closed path from the list: it starts at the first point, adds a line to every
        /// point, then closes back to the start. The first LineTo repeats the start and adds no
        /// length. The list must hold at least one point, since points[0] is read first.
        /// </summary>
        public void DrawPolygonCurvesCanvas(List<PointF> points, CurveColors fillColor1, PlotColors fillColor2 = PlotColors.None, bool fill = false)
        {
            Path p = new Path();

            p.MoveTo((points[0].X + DirectCanvasZeroPointX) * DPIScaleFactor, (points[0].Y + DirectCanvasZeroPointY) * DPIScaleFactor);

            for (int i = 0; i < points.Count; i++)
            {
                p.LineTo((points[i].X + DirectCanvasZeroPointX) * DPIScaleFactor, (points[i].Y + DirectCanvasZeroPointY) * DPIScaleFactor);
            }

            p.Close();

            Paint pen = AndroidResources.CurvePens[CurvePens.PolygonPen];

            if (fill)
            {
                pen.SetStyle(Paint.Style.Fill);               
            }
            else
            {
                pen.SetStyle(Paint.Style.Stroke);
            }

            if (fillColor1 != CurveColors.None)
            {
                pen.Color = new Android.Graphics.Color(AndroidResources.CurveColors[fillColor1].ToArgb());
            }
            else if (fillColor2 != PlotColors.None)
            {
                pen.Color = new Android.Graphics.Color(AndroidResources.PlotColors[fillColor2].ToArgb());
            }

            UIControl.CurvesCanvas.DrawPath(p, pen);
        }

        public void DrawStringCurvesCanvas(string s, PointF point, CurveFonts curveFont, PlotFonts plotFont = PlotFonts.None)
        {
            // String.ToString with a format provider returns the same string.
            s = s.ToString(CultureInfo.InvariantCulture);

            Paint p = null;
            float stringHeight = 0;

            // The curve font takes precedence over the plot font. One of them must be set, because
            // the single-line branch below uses p.
            if (curveFont != CurveFonts.None)
            {
                p = AndroidResources.CurveFonts[curveFont];
                // Height is measured for the whole text with '~' turned into '-', which gives one
                // line's height.
                stringHeight = MeasureString(s.Replace("~", "-"), curveFont).Height;
            }
            else if (plotFont != PlotFonts.None)
            {
                p = AndroidResources.PlotFonts[plotFont];
                stringHeight = MeasureString(s.Replace("~", "-"), plotFont).Height;
            }

            // '~' separates lines. Each part is drawn by a recursive call 1.2 line heights below
            // the previous one, so height 10 puts lines at y, y+12 and y+24. The parts contain no
            // '~', so the recursion stops after one level.
            if (s.Contains("~"))
            {
                string[] sL = s.Split('~');

                for (int i = 0; i < sL.Length; i++)
                {
                    var p1 = new PointF(point.X, point.Y);
                    p1.Y += Convert.ToSingle(stringHeight * 1.2 * (i));
                    
                    if (curveFont != CurveFonts.None)
                    {
                        DrawStringCurvesCanvas(sL[i] + Environment.NewLine, p1, curveFont);
                    }
                    else if (plotFont != PlotFonts.None)
                    {
                        DrawStringCurvesCanvas(sL[i] + Environment.NewLine, p1, CurveFonts.None, plotFont);
                    }
                }

                return;
            }
            else
            {
                // The point is the top of the text: the baseline sits one line height lower,
                // raised by half the descent, before the zero-point shift and DPI scaling are
                // applied.
                UIControl.CurvesCanvas.DrawText(s, (point.X + DirectCanvasZeroPointX) * DPIScaleFactor, (point.Y + DirectCanvasZeroPointY + stringHeight - p.Descent() / 2) * DPIScaleFactor, p);
            }
        }

        /// <summary>
        /// Returns text size in unscaled units: pixel bounds divided by DPIScaleFactor and rounded
        /// up. For text with '~', the layout matches the line spacing used by
        /// DrawStringCurvesCanvas.
        /// </summary>
        public Size MeasureString(string s, CurveFonts curveFont, PlotFonts plotFont = PlotFonts.None)
        {
            s = s.ToString(CultureInfo.InvariantCulture);

            Paint p = null;

            if (curveFont != CurveFonts.None)
            {
                p = AndroidResources.CurveFonts[curveFont];
            }
            else if (plotFont != PlotFonts.None)
            {
                p = AndroidResources.PlotFonts[plotFont];
            }

            Rect r = new Rect();

            p.GetTextBounds(s, 0, s.Length, r);

            float heightFloat = r.Height() / DPIScaleFactor;
            float widthFloat = r.Width() / DPIScaleFactor;
            var result = new Size(Convert.ToInt32(Math.Ceiling(widthFloat)), Convert.ToInt32(Math.Ceiling(heightFloat)));

            if(s.Contains("~"))
            {
                string test = "~";
                // The number of lines used for the height is one more than the occurrences of "~".
                int lines = (s.Length - s.Replace(test, string.Empty).Length) / test.Length + 1;
                // Adds up the line heights plus 0.2-height gaps: height 10 with three lines gives
                // 30 + 4 = 34.
                result.Height = Convert.ToInt32(Math.Round(result.Height * (lines) + result.Height * 0.2 * ((lines) - 1)));
                // Width becomes that of the widest part, rounded rather than rounded up as in the
                // single-line case.
                result.Width = 0;

                foreach(string l in s.Split('~'))
                {
                    p.GetTextBounds(l, 0, l.Length, r);
                    if (Convert.ToInt32(Math.Round(r.Width() / (double)DPIScaleFactor)) > result.Width)
                    {                        
                        result.Width = Convert.ToInt32(Math.Round(r.Width() / (double)DPIScaleFactor));
                    }
                }                
            }

            return result;
        }

        /// <summary>
        /// Redraws plots when for instance axis are changed.
        /// </summary>
        public void RedrawPlot()
        {
            // Only forwards the call to the generator.
            PlotGenerator.RedrawPlot();
        }       
    }
}
