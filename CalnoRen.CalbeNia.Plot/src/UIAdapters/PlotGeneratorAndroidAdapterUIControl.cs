/*
 * A TextureView-based Android control that keeps an off-screen RGB565 bitmap and a Canvas that
 * draws into it, and passes drawing, resizing and touch input on to a generic UI adapter. Sizes
 * are kept in units of surface pixels divided by the adapter's DPIScaleFactor. When the surface
 * appears, the buffer is sized, a redraw is queued on the adapter's plot thread, and CanvasReady
 * is raised; later size changes queue a buffer rebuild and then a resize. Touches go first to a
 * ScaleGestureDetector: pinches become left-button mouse-wheel events, and other touches become
 * mouse down, move and up events. Each input handler claims the adapter's ThreadManager under
 * IsBusyLock and clears IsBusy when its work ends, so input that arrives while the manager refuses
 * work is dropped, not queued.
 */
using Android.Graphics;
using Android.Views;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Events;
using CalnoRen.CalbeNia.Events.Wrappers;
using System;
using System.Drawing;
using CalnoRen.CalbeNia.Plot.CurveSettings;

namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    /// <summary>
    /// T supplies the parent activity, DPI factor, plot thread, ThreadManager and mouse handlers;
    /// the control registers itself as its own surface texture listener.
    /// </summary>
    public class PlotGeneratorAndroidAdapterUIControl<T> : TextureView, TextureView.ISurfaceTextureListener, View.IOnTouchListener, IAndroidAdapterPlotUIControl, IPlotOnTouchListener where T : IPlotGeneratorAndroidUIAdapter
    {
        T _UIAdapter;
        internal T UIAdapter
        {
            get { return _UIAdapter; }
            set { _UIAdapter = value; }
        }

        /// <summary>
        /// Measured in raw touch pixels against LastTouchLocation: moving from X 100 to X 115 makes
        /// 100 &lt;= 115 - 15 true, so a move of 15 px or more on either axis counts as a drag.
        /// </summary>
        internal int DragThreshHold = 15;

        Canvas _plotCanvas;
        public Canvas PlotCanvas
        {
            get { return _plotCanvas; }
            set { _plotCanvas = value; }
        }

        global::Android.Graphics.Bitmap _bitmap;
        public global::Android.Graphics.Bitmap BufferedBitmap
        {
            get { return _bitmap; }
            set { _bitmap = value; }
        }
        /// <summary>
        /// Logical size (surface pixels / DPIScaleFactor), not the bitmap's pixel size.
        /// </summary>
        int CanvasHeight;
        int CanvasWidth;
        public Rectangle CanvasSize
        {
            get
            {
                return new Rectangle(0, 0, CanvasWidth, CanvasHeight);
            }
        }

        bool _IsSurfaceTextureAvailable;
        public bool IsSurfaceTextureAvailable
        {
            get { return _IsSurfaceTextureAvailable; }
            set { _IsSurfaceTextureAvailable = value; }
        }

        /// <summary>
        /// When true, OnSurfaceTextureSizeChanged does nothing, so the buffer keeps its current
        /// size.
        /// </summary>
        public bool IgnoreSurfaceTextureSizeChanged;

        /// <summary>
        /// Set from the current size at the start of every SetCanvasSize call, then compared with
        /// the new size to decide whether to rebuild.
        /// </summary>
        internal int PrevCanvasWidth, PrevCanvasHeight;

        /// <summary>
        /// Used when the runtime wraps an existing Java object; the adapter and the scale detector
        /// stay unset on this path.
        /// </summary>
        internal PlotGeneratorAndroidAdapterUIControl(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        /// <summary>
        /// The scale detector is created here because OnTouch feeds it every event and OnScale
        /// reads the adapter through the listener's back reference.
        /// </summary>
        internal PlotGeneratorAndroidAdapterUIControl(T uIAdapter) : base(uIAdapter.ParentActivity)
        {
            this.UIAdapter = uIAdapter;
            this.SurfaceTextureListener = this;
            _scaleListener = new ScaleListener(this);
            _scaleDetector = new ScaleGestureDetector(this.UIAdapter.ParentActivity, _scaleListener);
        }

        /// <summary>
        /// The canvas is disposed and the bitmap is recycled before base disposal, so that their
        /// native memory is released along with the view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (PlotCanvas != null)
            {
                PlotCanvas.Dispose();
            }
            if (BufferedBitmap != null)
            {
                BufferedBitmap.Recycle();
                BufferedBitmap.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// With DPIScaleFactor 2.0 and a 1080x1920 surface, the logical size is 540x960 and the
        /// bitmap is 1080x1920. Math.Round rounds halves to even, so 1081 px gives 540.5, then 540,
        /// and a bitmap 1080 px wide.
        /// </summary>
        internal virtual void SetCanvasSize(int pixelWidth, int pixelHeight)
        {
            var width = Convert.ToInt32(Math.Round(pixelWidth / this.UIAdapter.DPIScaleFactor));
            var height = Convert.ToInt32(Math.Round(pixelHeight / this.UIAdapter.DPIScaleFactor));

            PrevCanvasWidth = CanvasWidth;
            PrevCanvasHeight = CanvasHeight;
            CanvasWidth = width;
            CanvasHeight = height;
            // A call with an unchanged logical size keeps the existing bitmap and whatever was
            // drawn on it.
            if (BufferedBitmap == null || PlotCanvas == null || PrevCanvasWidth != CanvasWidth || PrevCanvasHeight != CanvasHeight)
            {
                if (BufferedBitmap != null)
                {
                    // The old bitmap's pixel memory is freed before its reference is replaced.
                    BufferedBitmap.Recycle();
                }

                BufferedBitmap = global::Android.Graphics.Bitmap.CreateBitmap(Convert.ToInt32(Math.Round(width * this.UIAdapter.DPIScaleFactor)),
                                                                              Convert.ToInt32(Math.Round(height * this.UIAdapter.DPIScaleFactor)),
                                                                              global::Android.Graphics.Bitmap.Config.Rgb565);

                // A new buffer starts out filled with the plot background colour until the next
                // draw.
                BufferedBitmap.EraseColor((int)AndroidResources.PlotColors[PlotColors.BackgroundColor]);


                if (PlotCanvas != null)
                {
                    // The old canvas is bound to the bitmap just replaced, so it is disposed
                    // rather than reused.
                    PlotCanvas.Dispose();
                }

                PlotCanvas = new global::Android.Graphics.Canvas(BufferedBitmap);
            }
        }

        public delegate void EventCanvasReady();

        /// <summary>
        /// Raised from OnSurfaceTextureAvailable once the buffer exists; it is not raised on
        /// resize.
        /// </summary>
        public event EventCanvasReady CanvasReady;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        internal virtual void OnCanvasReady()
        {
            if (CanvasReady != null)
            {
                CanvasReady();
            }
        }

        /// <summary>
        /// The buffer is sized before the redraw is queued, so the queued redraw finds a canvas;
        /// CanvasReady is raised last, after the flag is set.
        /// </summary>
        public virtual void OnSurfaceTextureAvailable(global::Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            SetCanvasSize(width, height);
            QueueRedraw();
            IsSurfaceTextureAvailable = true;
            OnCanvasReady();
        }

        /// <summary>
        /// Runs Redraw on the adapter's plot thread under the name "Redraw" with the Redraw thread
        /// type.
        /// </summary>
        public void QueueRedraw()
        {
            this.UIAdapter.RunOnPlotThread("Redraw", Redraw, enumThreadType.Redraw, true);
        }

        public void Redraw()
        {
            this.UIAdapter.Redraw();
        }

        /// <summary>
        /// Uses the same name and thread type as QueueRedraw, but runs Resize.
        /// </summary>
        public void QueueResize()
        {
            this.UIAdapter.RunOnPlotThread("Redraw", Resize, enumThreadType.Redraw, true);
        }

        public void Resize()
        {
            this.UIAdapter.Resize();
        }

        /// <summary>
        /// Returning false tells Android that the listener owns the SurfaceTexture's release. The
        /// bitmap and canvas are kept, so a later OnSurfaceTextureAvailable with the same logical
        /// size reuses them.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(global::Android.Graphics.SurfaceTexture surface)
        {
            IsSurfaceTextureAvailable = false;
            return false;
        }

        /// <summary>
        /// The buffer rebuild is queued as Miscellaneous work and the resize is queued after it as
        /// Redraw work. Neither runs on the UI thread that delivers this callback.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(global::Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            if (!IgnoreSurfaceTextureSizeChanged)
            {

                this.UIAdapter.RunOnPlotThread("SetCanvasSize", () =>
                {
                    this.SetCanvasSize(width, height);
                }, enumThreadType.Miscellaneous, true);
                this.QueueResize();
            }
        }

        /// <summary>
        /// No per-frame work is needed.
        /// </summary>
        public void OnSurfaceTextureUpdated(global::Android.Graphics.SurfaceTexture surface)
        {
        }

        /// <summary>
        /// Gesture state shared by OnTouch and ScaleListener. IsDrag suppresses the tap on Up,
        /// WasScaling blocks drag moves until the next Up, and MouseDownDetected gates moves and
        /// the Up handling.
        /// </summary>
        internal bool IsDrag, MouseDownDetected, WasScaling;
        internal System.Drawing.PointF LastTouchLocation;
        internal ScaleGestureDetector _scaleDetector;
        internal ScaleListener _scaleListener;

        /// <summary>
        /// Turns each pinch step into a synthetic wheel event and records when it did so, so that
        /// OnTouch can hold back drags that follow a pinch.
        /// </summary>
        internal sealed class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            readonly PlotGeneratorAndroidAdapterUIControl<T> plotUIControl;
            internal DateTime PinchLastEvent;
            /// <summary>
            /// Move events arriving within 20 ms of the last handled pinch step are not forwarded.
            /// Starting PinchLastEvent one delay in the past means the first moves are not held
            /// back.
            /// </summary>
            internal TimeSpan PinchDelay = new TimeSpan(0, 0, 0, 0, 20);

            public ScaleListener(PlotGeneratorAndroidAdapterUIControl<T> _plotUIControl)
            {
                this.plotUIControl = _plotUIControl;
                PinchLastEvent = DateTime.Now - PinchDelay;
            }

            /// <summary>
            /// Runs its work on the calling thread, unlike the touch handlers. It returns true even
            /// when the ThreadManager refuses, so the detector treats a skipped step as handled and
            /// does not add its span change to the next one.
            /// </summary>
            public override bool OnScale(ScaleGestureDetector detector)
            {
                bool started;
                lock (plotUIControl.UIAdapter.ThreadManager.IsBusyLock)
                {
                    started = plotUIControl.UIAdapter.ThreadManager.RequestExecuteThread(new object());
                    if (started)
                    {
                        plotUIControl.UIAdapter.ThreadManager.IsBusy = true;
                    }
                }
                if (started)
                {
                    // Setting IsDrag makes the later Up skip OnMouseUp, and WasScaling blocks drag
                    // moves until that Up.
                    plotUIControl.WasScaling = true;
                    plotUIControl.IsDrag = true;
                    PinchLastEvent = DateTime.Now;
                    // Each axis becomes a fixed wheel delta of plus or minus 60 only when its span
                    // changes by more than 5 px. A span going from 300 to 310 gives 60; from 300
                    // to 303 it gives 0.
                    int deltaX = 0, deltaY = 0;
                    var threshold = 5;
                    if (Math.Abs(detector.CurrentSpanX - detector.PreviousSpanX) > threshold)
                    {
                        if (Math.Abs(detector.CurrentSpanX) > Math.Abs(detector.PreviousSpanX))
                        {
                            deltaX = 60;
                        }
                        else if (Math.Abs(detector.CurrentSpanX) < Math.Abs(detector.PreviousSpan))
                        {
                            deltaX = -60;
                        }
                    }
                    if (Math.Abs(detector.CurrentSpanY - detector.PreviousSpanY) > threshold)
                    {
                        if (Math.Abs(detector.CurrentSpanY) > Math.Abs(detector.PreviousSpanY))
                        {
                            deltaY = 60;
                        }
                        else if (Math.Abs(detector.CurrentSpanY) < Math.Abs(detector.PreviousSpanY))
                        {
                            deltaY = -60;
                        }
                    }
                    // When both deltas are 0, nothing is sent, but the flags above are still set
                    // and IsBusy is still cleared below.
                    if (deltaX != 0 || deltaY != 0)
                    {
                        // The focus point is converted to logical units in the same way as the
                        // canvas size.
                        var mouseEventArgs = new CustomMouseEventArgs()
                        {
                            X = Convert.ToInt32(Math.Round(detector.FocusX / this.plotUIControl.UIAdapter.DPIScaleFactor)),
                            Y = Convert.ToInt32(Math.Round(detector.FocusY / this.plotUIControl.UIAdapter.DPIScaleFactor)),
                            DeltaX = deltaX,
                            DeltaY = deltaY,
                            Button = CustomMouseEventArgs.MouseButtons.Left
                        };
                        this.plotUIControl.UIAdapter.OnMouseWheel(mouseEventArgs);
                    }
                    // The busy flag is cleared here, as this event started the work.
                    lock (plotUIControl.UIAdapter.ThreadManager.IsBusyLock)
                    {
                        plotUIControl.UIAdapter.ThreadManager.IsBusy = false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Every event reaches the scale detector first; while a pinch is in progress, no mouse
        /// events are produced. It always returns true, so the view keeps receiving the rest of the
        /// gesture.
        /// </summary>
        public virtual bool OnTouch(View v, global::Android.Views.MotionEvent e)
        {
            this._scaleDetector.OnTouchEvent(e);
            if (!this._scaleDetector.IsInProgress)
            {
                var mouseEventArgs = e.ToCustomMouseEventArgs();
                // Mouse arguments are in logical units, while LastTouchLocation and the drag
                // threshold stay in raw pixels.
                mouseEventArgs.X = Convert.ToInt32(Math.Round(mouseEventArgs.X / this.UIAdapter.DPIScaleFactor));
                mouseEventArgs.Y = Convert.ToInt32(Math.Round(mouseEventArgs.Y / this.UIAdapter.DPIScaleFactor));
                var sinceLastPinch = DateTime.Now - _scaleListener.PinchLastEvent;
                switch (e.Action)
                {
                    case global::Android.Views.MotionEventActions.Down:
                        MouseDownDetected = true;
                        // The drag origin is set only on Down and Up, so drag distance is measured
                        // from where the finger went down.
                        this.LastTouchLocation = new System.Drawing.PointF(e.GetX(), e.GetY());
                        bool downStarted;
                        lock (this.UIAdapter.ThreadManager.IsBusyLock)
                        {
                            downStarted = this.UIAdapter.ThreadManager.RequestExecuteThread(new object());
                            if (downStarted)
                            {
                                this.UIAdapter.ThreadManager.IsBusy = true;
                            }
                        }
                        if (downStarted)
                        {

                            // The handler runs on a new Java thread so the UI thread is not
                            // blocked. IsBusy is cleared before SetNotBusy is called.
                            new global::Java.Lang.Thread(new global::Java.Lang.Runnable(delegate
                            {
                                this.UIAdapter.SetBusy();
                                this.UIAdapter.OnMouseDown(mouseEventArgs);
                                lock(this.UIAdapter.ThreadManager.IsBusyLock)
                                {
                                    this.UIAdapter.ThreadManager.IsBusy = false;
                                }
                                this.UIAdapter.SetNotBusy();
                            })).Start();
                        }
                        break;
                    case global::Android.Views.MotionEventActions.Move:
                        // Once the threshold is passed, IsDrag stays true until Up, even if the
                        // finger moves back.
                        if (LastTouchLocation.X <= e.GetX() - DragThreshHold || LastTouchLocation.X >= e.GetX() + DragThreshHold || LastTouchLocation.Y <= e.GetY() - DragThreshHold || LastTouchLocation.Y >= e.GetY() + DragThreshHold)
                        {
                            IsDrag = true;
                            // A move is forwarded only after a Down, with no pinch since the last
                            // Up, and more than PinchDelay after the last pinch step. A move
                            // refused by the ThreadManager is dropped; the next forwarded move
                            // carries the current position.
                            if (MouseDownDetected && !WasScaling && sinceLastPinch > _scaleListener.PinchDelay)
                            {
                                bool moveStarted;
                                lock (this.UIAdapter.ThreadManager.IsBusyLock)
                                {
                                    moveStarted = this.UIAdapter.ThreadManager.RequestExecuteThread(new object());
                                    if (moveStarted)
                                    {
                                        this.UIAdapter.ThreadManager.IsBusy = true;
                                    }
                                }
                                if (moveStarted)
                                {

                                    new global::Java.Lang.Thread(new global::Java.Lang.Runnable(delegate
                                    {
                                        this.UIAdapter.SetBusy();
                                        this.UIAdapter.OnMouseMove(mouseEventArgs);
                                        lock (this.UIAdapter.ThreadManager.IsBusyLock)
                                        {
                                            this.UIAdapter.ThreadManager.IsBusy = false;
                                        }
                                        this.UIAdapter.SetNotBusy();
                                    })).Start();
                                }
                            }
                        }
                        break;
                    case global::Android.Views.MotionEventActions.Up:
                        // Cleared on every Up, even without a preceding Down, so the next gesture
                        // can drag again.
                        WasScaling = false;

                        this.LastTouchLocation = new System.Drawing.PointF(e.GetX(), e.GetY());

                        if (MouseDownDetected)
                        {
                            // OnMouseUp is sent only for a tap. Drags and pinches both set IsDrag,
                            // so they end without an Up event reaching the adapter.
                            if (!IsDrag)
                            {
                                bool upStarted;
                                lock (this.UIAdapter.ThreadManager.IsBusyLock)
                                {
                                    upStarted = this.UIAdapter.ThreadManager.RequestExecuteThread(new object());
                                    if (upStarted)
                                    {
                                        this.UIAdapter.ThreadManager.IsBusy = true;
                                    }
                                }
                                if (upStarted)
                                {
                                    new global::Java.Lang.Thread(delegate
                                    {
                                        this.UIAdapter.SetBusy();
                                        this.UIAdapter.OnMouseUp(mouseEventArgs);
                                        lock (this.UIAdapter.ThreadManager.IsBusyLock)
                                        {
                                            this.UIAdapter.ThreadManager.IsBusy = false;
                                        }
                                        this.UIAdapter.SetNotBusy();
                                    }).Start();
                                }
                            }
                            // Reset whether or not the Up work was started, ready for the next
                            // Down.
                            IsDrag = false;
                            MouseDownDetected = false;
                        }
                        break;
                }
            }
            return true;
        }
    }
}
