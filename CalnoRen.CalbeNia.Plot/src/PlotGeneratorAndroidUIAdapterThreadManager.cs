/*
 * A single background Java thread runs queued UI actions one at a time, taking them from the front
 * of a list. QueueThread first drops duplicate delegates and merges, drops or reorders entries
 * according to their enumThreadType. The worker runs an entry only when the surface texture is
 * available (or the entry does not need it) and neither IsBusy nor IsRendering is set, and it
 * holds IsBusy while the action runs. IsBusy and IsRendering are shared with other code through
 * their lock objects, and RequestExecuteThread checks the same conditions plus whether the worker
 * is inside a pass. Between passes the worker sleeps 100 ms, and Dispose stops the loop and
 * interrupts the thread.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Java.Lang;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using Thread = Java.Lang.Thread;

namespace CalnoRen.CalbeNia.Plot
{
    public class PlotGeneratorAndroidUIAdapterThreadManager : IDisposable
    {
        /// <summary>
        /// Only IsSurfaceTextureAvailable is read from it, by both RequestExecuteThread and the
        /// worker loop.
        /// </summary>
        IAndroidAdapterPlotUIControl UIControl;
        /// <summary>
        /// The worker thread starts here, so actions queued right after construction are picked up
        /// on its next pass.
        /// </summary>
        internal PlotGeneratorAndroidUIAdapterThreadManager(IAndroidAdapterPlotUIControl uIControl)
        {
            UIControl = uIControl;
            _processingThread = new Java.Lang.Thread(ProcessThread);
            _processingThread.Name = "AndroidUIProcessingThread";
            _processingThread.Start();
        }

        Java.Lang.Thread _processingThread; //managed thread dispatch
        /// <summary>
        /// Each entry holds the action, its kind, and whether it needs the surface texture. The
        /// list is also the lock object for every access to it, and index 0 runs next.
        /// </summary>
        List<Tuple<System.Action, enumThreadType, bool>> QueuedThreads = new List<Tuple<System.Action, enumThreadType, bool>>();

        private readonly object _ProcessingLock = new object();
        /// <summary>
        /// True while the worker is inside a pass that drains the queue; RequestExecuteThread
        /// reports false during that time.
        /// </summary>
        bool Processing;
        private object ProcessingLock { get => _ProcessingLock; }

        private readonly object _IsBusyLock = new object();
        /// <summary>
        /// Set by the worker while an action runs. The property itself takes no lock, so reads and
        /// writes should hold IsBusyLock, as this class does.
        /// </summary>
        bool _IsBusy; //busy modifying buffer
        public bool IsBusy { get => _IsBusy; set => _IsBusy = value; }
        public object IsBusyLock { get => _IsBusyLock; }

        private readonly object _IsRenderingLock = new object();
        /// <summary>
        /// Never set in this class. While it is true, the worker holds on to its current entry and
        /// does not run it.
        /// </summary>
        bool _IsRendering;
        internal bool IsRendering { get => _IsRendering; set => _IsRendering = value; }
        internal object IsRenderingLock { get => _IsRenderingLock; }

        /// <summary>
        /// Executes if not processing and not busy and not rendering and texture is available
        /// </summary>
        /// <param name="thread"></param>
        /// <returns></returns>
        public bool RequestExecuteThread(object thread)
        {
            // Locks nest as ProcessingLock, IsBusyLock, IsRenderingLock. The worker nests
            // IsBusyLock then IsRenderingLock in the same relative order, so callers taking these
            // locks should keep that order to avoid deadlock.
            lock (ProcessingLock)
            {
                if (!Processing && UIControl.IsSurfaceTextureAvailable)
                {
                    lock (IsBusyLock)
                    {
                        if (IsBusy)
                            return false;
                        lock (IsRenderingLock)
                        {
                            if (IsRendering)
                                return false;
                            // True only when the worker is between passes, the texture is
                            // available, and nothing is busy or rendering. The answer can be out
                            // of date as soon as the locks are released.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Coalesces by kind before adding. For example, with a queue of [Redraw A, Rescale B] and
        /// a new Redraw C with a different delegate: A is removed, B moves to the end and C is not
        /// added, which leaves [B].
        /// </summary>
        public void QueueThread(System.Action action, enumThreadType threadType = enumThreadType.Miscellaneous, bool requiresTextureAvailable = true)
        {
            lock (QueuedThreads)
            {
                bool dontAdd = false;

                // Loops over a copy so the real list can be changed inside the loop. Entries seen
                // before a break have already had their removals applied.
                foreach (Tuple<System.Action, enumThreadType, bool> t in new List<Tuple<System.Action, enumThreadType, bool>>(QueuedThreads))
                {
                    // The same delegate, or one with the same method and target, is not added a
                    // second time.
                    if (t.Item1 == action)
                    {
                        dontAdd = true;
                        break;
                    }
                    if (t.Item1.Method == action.Method && t.Item1.Target == action.Target)
                    {
                        dontAdd = true;
                        break;
                    }

                    // A new DrawCurvePoints is dropped when a Redraw is already waiting, and that
                    // Redraw moves to the back so it runs after everything else currently queued.
                    if (threadType == enumThreadType.DrawCurvePoints && t.Item2 == enumThreadType.Redraw)
                    {
                        //move redraw toward back;
                        QueuedThreads.Remove(t);
                        QueuedThreads.Add(t);
                        dontAdd = true;
                        break;
                    }

                    // A new Redraw replaces waiting DrawCurvePoints and Redraw entries.
                    if (threadType == enumThreadType.Redraw && t.Item2 == enumThreadType.DrawCurvePoints)
                    {
                        QueuedThreads.Remove(t);
                    }

                    if (threadType == enumThreadType.Redraw && t.Item2 == enumThreadType.Redraw)
                        QueuedThreads.Remove(t);

                    // A waiting Rescale absorbs a new Redraw: the Rescale moves to the back and
                    // the Redraw is not added.
                    if (threadType == enumThreadType.Redraw && t.Item2 == enumThreadType.Rescale)
                    {
                        QueuedThreads.Remove(t);
                        QueuedThreads.Add(t);
                        dontAdd = true;
                        break;
                    }

                    // Each kind from here on removes earlier entries of the same or an overlapping
                    // kind, so only the newest request of that group survives.
                    if (threadType == enumThreadType.Rescale)
                    {
                        if (t.Item2 == enumThreadType.Redraw || t.Item2 == enumThreadType.Rescale)
                            QueuedThreads.Remove(t);

                    }

                    if (threadType == enumThreadType.ChangePlotMode)
                    {
                        if (t.Item2 == enumThreadType.ChangePlotMode)
                            QueuedThreads.Remove(t);
                    }

                    if (threadType == enumThreadType.HideAll || threadType == enumThreadType.ShowAll)
                    {
                        if (t.Item2 == enumThreadType.HideAll || t.Item2 == enumThreadType.ShowAll)
                            QueuedThreads.Remove(t);
                    }

                    if (threadType == enumThreadType.SetSmartScaling)
                    {
                        if (t.Item2 == enumThreadType.SetSmartScaling)
                            QueuedThreads.Remove(t);
                    }

                    if (threadType == enumThreadType.SetSelectedCurve)
                    {
                        if (t.Item2 == enumThreadType.SetSelectedCurve)
                            QueuedThreads.Remove(t);
                    }

                    // SetOnlySelectedCurveVisible also discards waiting SetSelectedCurve entries,
                    // but SetSelectedCurve never discards it.
                    if (threadType == enumThreadType.SetOnlySelectedCurveVisible)
                    {
                        if (t.Item2 == enumThreadType.SetOnlySelectedCurveVisible || t.Item2 == enumThreadType.SetSelectedCurve || t.Item2 == enumThreadType.SetCurveVisibility)
                            QueuedThreads.Remove(t);
                    }

                    if (threadType == enumThreadType.SetCurveVisibility)
                    {
                        if (t.Item2 == enumThreadType.SetCurveVisibility || t.Item2 == enumThreadType.SetOnlySelectedCurveVisible)
                            QueuedThreads.Remove(t);
                    }
                }

                if (!dontAdd)
                {
                    // ChangeCanvasSize goes to the front and runs before anything else. It is only
                    // filtered by the delegate match above, not by kind.
                    if (threadType == enumThreadType.ChangeCanvasSize)
                    {
                        QueuedThreads.Insert(0, new Tuple<System.Action, enumThreadType, bool>(action, threadType, requiresTextureAvailable));
                        return;
                    }
                    QueuedThreads.Add(new Tuple<System.Action, enumThreadType, bool>(action, threadType, requiresTextureAvailable));
                }
            }
        }

        /// <summary>
        /// The entry the worker has already taken is no longer in the list, so it is not counted
        /// here.
        /// </summary>
        public bool IsThreadQueued(enumThreadType threadType)
        {
            lock (QueuedThreads)
            {
                foreach (Tuple<System.Action, enumThreadType, bool> t in QueuedThreads)
                {
                    if (t.Item2 == threadType)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each pass sets Processing, then keeps taking and running entries until one cannot run or
        /// the queue is empty. It then clears Processing and sleeps.
        /// </summary>
        private void ProcessThread()
        {
            // Java priorities run from 1 to 10 with 5 as normal, so this worker runs below normal
            // priority.
            Thread.CurrentThread().Priority = 3;

            // current lasts across passes. An entry taken while it cannot run is held here and
            // retried on the next pass instead of going back into the list, so newly queued
            // ChangeCanvasSize entries wait behind it.
            Tuple<System.Action, enumThreadType, bool> current = null;
            try
            {
                _running = true;
                while (_running)
                {
                    lock (ProcessingLock)
                        Processing = true;

                    bool execute = true;
                    while (execute)
                    {
                        execute = false;
                        if (current == null)
                        {
                            lock (QueuedThreads)
                            {
                                if (QueuedThreads.Count > 0)
                                {
                                    current = QueuedThreads[0];
                                    QueuedThreads.RemoveAt(0);
                                }
                            }
                        }
                        if (current != null)
                        {
                            // IsBusy is claimed under the same locks that guard the checks, so no
                            // other holder of IsBusyLock can set it in between.
                            if (UIControl.IsSurfaceTextureAvailable || !current.Item3)
                            {
                                lock (IsBusyLock)
                                {
                                    if (!IsBusy)
                                    {
                                        lock (IsRenderingLock)
                                        {
                                            if (!IsRendering)
                                            {
                                                IsBusy = true;
                                                execute = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (execute)
                        {
                            // The action runs outside every lock; an ordinary exception here is
                            // logged and the worker carries on with the next item.
                            try
                            {
                                current.Item1();
                            }
                            catch (System.Exception ex) when (!(ex is InterruptedException))
                            {
                                Log.Error("AndroidUIProcessingThread", ex.ToString());
                            }
                            finally
                            {
                                // Because current is cleared in finally, a failing action is
                                // dropped rather than retried, and IsBusy is released even when
                                // the exception escapes.
                                current = null;

                                lock (IsBusyLock)
                                    IsBusy = false;
                            }

                            // After each run the loop tries the next entry straight away, without
                            // the 100 ms sleep.
                            Thread.Yield();
                        }
                    }

                    lock (ProcessingLock)
                        Processing = false;

                    // Interrupt during this Sleep throws InterruptedException, which ends the loop
                    // through the outer catch.
                    Thread.Sleep(100);
                }
            }
            catch (InterruptedException)
            {

            }
            finally
            {
                Log.Debug("", "");
            }
        }

        /// <summary>
        /// Cleared by Dispose so the while loop ends after the current pass.
        /// </summary>
        private bool _running;

        private bool disposedValue;

        /// <summary>
        /// Runs once. With disposing false, only the thread reference is dropped and the worker is
        /// not stopped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _running = false;
                    _processingThread.Interrupt();
                }

                _processingThread = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }

}
