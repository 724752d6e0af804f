/*
 * Backs a curves plot on Android with an offscreen ARGB bitmap and canvas, and turns touch events
 * into mouse down, move and up calls on the adapter that run off the UI thread. SetCanvasSize
 * rebuilds the bitmap and canvas when the size changes, and lowers the adapter's oversampling
 * factor when allocation runs out of memory. OnTouch first feeds the pinch detector and converts
 * coordinates to DPI-independent units. For each action it then asks the adapter's ThreadManager
 * for permission under IsBusyLock before starting a worker thread. The MouseUpDetected flag,
 * guarded by its own lock, holds off new touch work while a drag-end reset is queued.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Events.Wrappers;

namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    public class CurvesGeneratorAndroidAdapterUIControl :PlotGeneratorAndroidAdapterUIControl<CurvesGeneratorAndroidUIAdapter>
{
        /// <summary>
        /// Drawing surface bound to BufferedBitmapForCurves; SetCanvasSize always recreates the two
        /// together.
        /// </summary>
        internal Canvas CurvesCanvas;
        internal Bitmap BufferedBitmapForCurves;
        /// <summary>
        /// Guards _MouseUpDetected, which is read and written from the UI thread and from the
        /// queued drag-end work.
        /// </summary>
        private readonly object _MouseUpDetectedLock = new object();
        /// <summary>
        /// True from the moment a drag ends until the queued reset has run; while true, down, move
        /// and tap-up work is skipped.
        /// </summary>
        private bool _MouseUpDetected = false;

        /// <summary>
        /// JNI constructor for wrapping an existing Java peer; the adapter-based constructor below
        /// is the one that supplies UIAdapter.
        /// </summary>
        public CurvesGeneratorAndroidAdapterUIControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CurvesGeneratorAndroidAdapterUIControl(CurvesGeneratorAndroidUIAdapter uIAdapter):base(uIAdapter)
        {
            UIAdapter = uIAdapter;
        }

        /// <summary>
        /// Disposes the canvas before recycling its bitmap, so the native pixel memory is released
        /// at once rather than left to the garbage collector. This runs whether or not disposing is
        /// true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (CurvesCanvas != null) CurvesCanvas.Dispose();
            if (BufferedBitmapForCurves != null)
            {
                BufferedBitmapForCurves.Recycle();
                BufferedBitmapForCurves.Dispose();
            }
            base.Dispose(disposing);
        }


        internal override void SetCanvasSize(int pixelWidth, int pixelHeight)
        {
            base.SetCanvasSize(pixelWidth, pixelHeight);

            // Converts physical pixels to DPI-independent units, e.g. 1080 px at a scale of 2.5
            // gives 432.
            int intWidth = Convert.ToInt32(Math.Round((pixelWidth / UIAdapter.DPIScaleFactor)));
            int intHeight = Convert.ToInt32(Math.Round((pixelHeight / UIAdapter.DPIScaleFactor)));

            // Rebuilds only when the bitmap or canvas is missing or the size tracked by the base
            // class has changed, so repeated calls with the same size keep the existing surfaces.
            if (BufferedBitmapForCurves == null || CurvesCanvas == null || PrevCanvasWidth != CanvasSize.Width || PrevCanvasHeight != CanvasSize.Height)
            {
                // The old bitmap is recycled before the new allocation so its memory is free for
                // the retry loop below.
                if (BufferedBitmapForCurves != null) BufferedBitmapForCurves.Recycle();

                bool inTryBlock = true;

                while (inTryBlock)
                {
                    try
                    {
                        // Scales back to pixels and then by the oversampling factor, e.g. 432 ×
                        // 2.5 × 2.0 = 2160, so the bitmap can be larger than the view.
                        BufferedBitmapForCurves = Bitmap.CreateBitmap(
                            Convert.ToInt32(Math.Round(intWidth * UIAdapter.DPIScaleFactor * UIAdapter.DirectCanvasWidthHeightFactor)),
                            Convert.ToInt32(Math.Round(intHeight * UIAdapter.DPIScaleFactor * UIAdapter.DirectCanvasWidthHeightFactor)),
                            Bitmap.Config.Argb8888);

                        inTryBlock = false;
                    }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        // Each out-of-memory failure lowers the factor by 0.5 and retries, e.g.
                        // 2.0 to 1.5 to 1.0. Once the factor is below 1.5, the failure is rethrown
                        // as a general Exception. The lowered factor stays on the adapter for
                        // later calls.
                        if(UIAdapter.DirectCanvasWidthHeightFactor >= 1.5)
                        {
                            UIAdapter.DirectCanvasWidthHeightFactor -= 0.5f;
                        }
                        else
                        {
                            throw new Exception(Plot.Resources.MemoryError);
                        }
                    }
                }

                if (CurvesCanvas != null) CurvesCanvas.Dispose();
                // The new canvas draws into the newly allocated bitmap; the previous canvas was
                // bound to the recycled one.
                CurvesCanvas = new Canvas(BufferedBitmapForCurves);
            }
        }

        /// <summary>
        /// Plain wrapper over the field; callers hold MouseUpDetectedLock around every read and
        /// write.
        /// </summary>
        private bool MouseUpDetected { 
            get
            {
                return _MouseUpDetected;
            }
            set
            {
                _MouseUpDetected = value;
            } 
        }

        private object MouseUpDetectedLock
        { 
            get
            {
                return _MouseUpDetectedLock;
            } 
        }

        /// <summary>
        /// Always returns true, so the view consumes every touch event it receives.
        /// </summary>
        public override bool OnTouch(View v, MotionEvent e)
        {

            // The pinch detector only sees events while no pan offset is pending, so a pinch
            // cannot begin on top of an unfinished pan.
            if (UIAdapter.CurvePanOffsetLeft == 0 && UIAdapter.CurvePanOffsetTop == 0)
            {
                _scaleDetector.OnTouchEvent(e);
            }

            // Outside a pinch, the adapter's new axis scale factors go back to 1, meaning no
            // pending zoom.
            if (!_scaleDetector.IsInProgress)
            {
                UIAdapter.NewXAxisBottomScaleFactor = 1;
                UIAdapter.NewYAxisLeftScaleFactor = 1;
            }

            // The converted event args are captured by the worker lambdas below.
            // LastTouchLocation, by contrast, stays in raw pixels, because it is compared with raw
            // GetX and GetY values.
            CustomMouseEventArgs eventArgs = e.ToCustomMouseEventArgs();
            eventArgs.X = Convert.ToInt32(Math.Round(eventArgs.X / UIAdapter.DPIScaleFactor));
            eventArgs.Y = Convert.ToInt32(Math.Round(eventArgs.Y / UIAdapter.DPIScaleFactor));

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    MouseDownDetected = true;
                    LastTouchLocation = new System.Drawing.PointF(e.GetX(), e.GetY());
                    if(!_scaleDetector.IsInProgress)
                    {
                        lock (MouseUpDetectedLock)
                        {
                            if (!MouseUpDetected)
                            {
                                // A fresh ticket object is passed on every request, so each
                                // request to the ThreadManager has its own identity.
                                var ticket = new object();
                                bool threadRequested = false;
                                // The request and the IsBusy update happen under one lock, so no
                                // other caller sees the granted state without IsBusy also being
                                // set.
                                lock (UIAdapter.ThreadManager.IsBusyLock)
                                {
                                    threadRequested = UIAdapter.ThreadManager.RequestExecuteThread(ticket);
                                    if (threadRequested)
                                    {
                                        UIAdapter.ThreadManager.IsBusy = true;
                                        Log.Debug(this.GetType().FullName, "IsBusy true");

                                    }
                                }

                                // When the request is refused, the touch is simply dropped and
                                // nothing retries it.
                                if (threadRequested)
                                {
                                    // Runs OnMouseDown on a separate Java thread, bracketed by
                                    // SetBusy and SetNotBusy. IsBusy is cleared under its lock
                                    // before SetNotBusy is called.
                                    new Java.Lang.Thread(new Java.Lang.Runnable(() =>
                                    {
                                        UIAdapter.SetBusy();
                                        UIAdapter.OnMouseDown(eventArgs);

                                        lock (UIAdapter.ThreadManager.IsBusyLock)
                                        {
                                            UIAdapter.ThreadManager.IsBusy = false;
                                        }

                                        UIAdapter.SetNotBusy();
                                    })).Start();
                                }
                            }
                        }
                    }
                    break;
                case MotionEventActions.Move:
                    if(!_scaleDetector.IsInProgress)
                    { 
                        // A move counts as a drag only when it leaves a square of DragThreshHold
                        // around the last touch. For example, with a threshold of 10, going from x
                        // 100 to x 105 on the same y stays inside the square, so no drag starts.
                        if (LastTouchLocation.X > e.GetX() - DragThreshHold && LastTouchLocation.X < e.GetX() + DragThreshHold
                   && LastTouchLocation.Y > e.GetY() - DragThreshHold && LastTouchLocation.Y < e.GetY() + DragThreshHold)
                        {
                            //no dragging
                        }
                        else
                        {
                            //we are in drag mode
                            IsDrag = true;

                            // Drag work waits until PinchDelay has passed since the last pinch
                            // event, so fingers lifting after a pinch are not taken as a pan.
                            System.TimeSpan timespanDrag = System.DateTime.Now - _scaleListener.PinchLastEvent;
                            bool isPassedScaleDelay = timespanDrag > _scaleListener.PinchDelay;

                            if (MouseDownDetected && !WasScaling && isPassedScaleDelay)
                            {
                                lock (MouseUpDetectedLock)
                                {
                                    if (!MouseUpDetected)
                                    {
                                        var ticket = new object();
                                        bool threadRequested = false;
                                        lock (UIAdapter.ThreadManager.IsBusyLock)
                                        {
                                            threadRequested = UIAdapter.ThreadManager.RequestExecuteThread(ticket);
                                            if (threadRequested)
                                            {
                                                UIAdapter.ThreadManager.IsBusy = true;
                                                Log.Debug(this.GetType().FullName, "IsBusy true");

                                            }
                                        }

                                        if (threadRequested)
                                        {
                                            // Unlike the down and tap-up paths, the move worker
                                            // does not call SetBusy or SetNotBusy; it only clears
                                            // IsBusy.
                                            new Java.Lang.Thread(new Java.Lang.Runnable(() =>
                                            {
                                                UIAdapter.OnMouseMove(eventArgs);
                                                lock (UIAdapter.ThreadManager.IsBusyLock)
                                                {
                                                    UIAdapter.ThreadManager.IsBusy = false;
                                                }
                                            })).Start();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;
                case MotionEventActions.Up:
                    // Any Up ends the scaling state, so the next gesture may drag again.
                    WasScaling = false;
                    LastTouchLocation = new System.Drawing.PointF(e.GetX(), e.GetY());
                    if (MouseDownDetected)
                    {
                        // A tap (down with no drag) sends OnMouseUp through the same
                        // request-and-thread pattern as down.
                        if (!IsDrag)
                        {
                            if(!_scaleDetector.IsInProgress)
                            { 
                                lock (MouseUpDetectedLock)
                                {
                                    if (!MouseUpDetected)
                                    {
                                         var ticket = new object();
                                         bool threadRequested = false;
                                         lock (UIAdapter.ThreadManager.IsBusyLock)
                                         {
                                            threadRequested = UIAdapter.ThreadManager.RequestExecuteThread(ticket);
                                            if (threadRequested)
                                            {
                                                UIAdapter.ThreadManager.IsBusy = true;
                                                Log.Debug(this.GetType().FullName, "IsBusy true");

                                            }
                                        }
                                        if (threadRequested)
                                        {
                                            new Java.Lang.Thread(new Java.Lang.Runnable(() =>
                                            {
                                                UIAdapter.SetBusy();
                                                // The worker also resets the drag flags; they are
                                                // reset on the UI thread after the switch as well.
                                                IsDrag = false;
                                                MouseDownDetected = false;
                                                UIAdapter.OnMouseUp(eventArgs);

                                                lock (UIAdapter.ThreadManager.IsBusyLock)
                                                {
                                                    UIAdapter.ThreadManager.IsBusy = false;
                                                }
                                                UIAdapter.SetNotBusy();
                                            })).Start();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //dragging

                            bool mouseUpDetected = true;

                            // Only the first Up after a drag claims the flag. The local
                            // mouseUpDetected records whether this call did, so a second Up before
                            // the reset runs queues nothing.
                            lock (MouseUpDetectedLock)
                            {
                                if (!MouseUpDetected)
                                {
                                    MouseUpDetected = true;
                                    mouseUpDetected = false;
                                }
                            }

                            if(!mouseUpDetected)
                            { 
                                // The reset goes through the ThreadManager queue rather than a
                                // direct thread, so it is not lost when the manager is busy.
                                UIAdapter.ThreadManager.QueueThread(new Action(() =>
                                {
                                    UIAdapter.SetBusy();
                                    // Pan offsets are cleared and the plot is redrawn only when
                                    // the adapter is neither panning nor scaling; otherwise the
                                    // offsets are kept.
                                    if (!UIAdapter.IsPanning && !UIAdapter.IsScaling)
                                    {
                                        UIAdapter.CurvePanOffsetLeft = 0;
                                        UIAdapter.CurvePanOffsetTop = 0;

                                        UIAdapter.Redraw();
                                    }

                                    // Clearing the flag lets down, move and tap-up touches start
                                    // work again.
                                    lock (MouseUpDetectedLock)
                                    {
                                        MouseUpDetected = false;
                                    }

                                    UIAdapter.SetNotBusy();
                                }), enumThreadType.Miscellaneous, true);

                            }
                        }
                    }

                    // Reset after every Up, whichever path ran, so the next Down starts a fresh
                    // gesture.
                    IsDrag = false;
                    MouseDownDetected = false;

                    break;
            }
            return true;
        }
    }
}
