/*
 * Keeps a curves plot in step with the measurements of a SessionManager. It subscribes to the
 * session's add, begin-remove and clear events, and for each added measurement also to that
 * measurement's curve and EISData add and remove events. These events become AddCurve, AddEISData,
 * RemoveCurve, Remove and Clear calls on the inherited generator. Plot changes are queued through
 * UIAdapter.RunOnPlotThread, so events raised on any thread touch the plot only from the plot
 * thread. Additions and batch removals are followed by a queued rescale.
 */
using System;
using System.Linq;
using CalnoRen;
using CalnoRen.Plottables;
using CalnoRen.Analysis;
using CalnoRen.Data;

using CalnoRen.CalbeNia.Plot.UIAdapter;

namespace CalnoRen.CalbeNia.Plot
{
    public class CurvesGeneratorSessionManager<T> : CurvesGenerator<T> where T : PlotGeneratorUIAdapterBase<ICurvesGenerator>, ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Supplies the measurement events and the selected measurement, and the added handler
        /// reads and writes it inside plot-thread work.
        /// </summary>
        private SessionManager _sessionManager;

        public CurvesGeneratorSessionManager(SessionManager sm, T uIAdapter, bool touchScreenMode = false, ISelectCurvePointOrLineAdapter<T> selectCurvePointOrLineAdapter = null, IPeakAdapter<T> peakAdapter = null, ICurvePointLabelAdapter<T> curvePointLabelAdapter = null) : base(uIAdapter, touchScreenMode, selectCurvePointOrLineAdapter, peakAdapter, curvePointLabelAdapter)
        {
            this.InitSessionManager(sm);
        }

        /// <summary>
        /// The constructor calls this to store the manager and attach the three session-level
        /// handlers. Per-measurement handlers are attached later, in the added handler, as each
        /// measurement arrives.
        /// </summary>
        public void InitSessionManager(SessionManager sm)
        {
            _sessionManager = sm;
            _sessionManager.MeasurementsAdded += new MeasurementHandler(_sessionManager_MeasurementsAdded);
            _sessionManager.MeasurementsBeginRemoving += new MeasurementHandler(_sessionManager_MeasurementsBeginRemoving);
            _sessionManager.MeasurementsCleared += new EventHandler(_sessionManager_MeasurementsCleared);
        }

        void _sessionManager_MeasurementsCleared(object sender, EventArgs e)
        {
            // Clear is passed as a delegate, so it runs later on the plot thread, tagged as a
            // miscellaneous job.
            this.UIAdapter.RunOnPlotThread("Clear on load", Clear, enumThreadType.Miscellaneous);
        }

        void _sessionManager_MeasurementsBeginRemoving(object sender, MeasurementsChangedEventArgs e)
        {
            foreach (Measurement m in e.ChangedMeasurements)
            {
                // A fresh delegate unsubscribes correctly because delegates compare equal by
                // target and method, which removes the instance attached in the added handler.
                m.CurvesAdded -= new Measurement.CurveCollectionChangedEventHandler(MeasurementCurvesAdded);
                m.CurveRemoved -= new Measurement.SingleCurveChangedEventHandler(MeasurementCurveRemoved);
                foreach (Curve c in m.GetCurveArray())
                {
                    // Each curve gets its own queued job. Since C# 5 the foreach variable is new
                    // on each iteration, so each lambda removes its own curve. The matching
                    // wrapper is looked up when the job runs, not when it is queued.
                    this.UIAdapter.RunOnPlotThread("Remove curve", () =>
                    {
                        RemoveCurve(FindCurveWithSettingsFromCurve(c), false);
                    });
                }

                foreach (EISData eisd in m.EISdata)
                {
                    this.UIAdapter.RunOnPlotThread("Remove curve", () =>
                    {
                        // Passes false here, unlike MeasurementEISDataRemoved, which passes true
                        // for a single EISData.
                        Remove(eisd, false);
                    });
                }
            }

            // Runs once on the calling thread, after all removals for this batch have been queued,
            // rather than once per curve.
            this.QueueRescale();
        }

        void _sessionManager_MeasurementsAdded(object sender, MeasurementsChangedEventArgs e)
        {
            this.UIAdapter.RunOnPlotThread("MeasurementsAdded", () =>
            {
                // This guard keeps First from throwing InvalidOperationException on an empty
                // session. For example, if the session holds A then B and B has just been added, A
                // becomes the selected measurement unless it already is, and SetMethod is called
                // with A's Method.
                if (_sessionManager.Count > 0)
                {
                    Measurement first = _sessionManager.First();
                    if (_sessionManager.SelectedMeasurement != first)
                    {
                        _sessionManager.SelectedMeasurement = first;
                        if (first != null)
                        {
                            SetMethod(first.Method);
                        }
                    }
                    // Only the measurements carried by this event are added, each item with false,
                    // and one rescale follows the loop.
                    foreach (Measurement m in e.ChangedMeasurements)
                    {
                        foreach (CalnoRen.Plottables.Curve c in m.GetCurveArray())
                        {
                            this.AddCurve(c, false);
                        }

                        // add listeners for new curves
                        m.CurvesAdded += new Measurement.CurveCollectionChangedEventHandler(MeasurementCurvesAdded);
                        m.CurveRemoved += new Measurement.SingleCurveChangedEventHandler(MeasurementCurveRemoved);

                        foreach (EISData curve in m.EISdata)
                        {
                            this.AddEISData(curve, false);
                        }

                        //add listeners for new curves
                        m.EISDataAdded += new Measurement.EISDataCollectionChangedEventHandler(MeasurementEISDataAdded);
                        m.EISDataRemoved += new Measurement.EISDataCollectionChangedEventHandler(MeasurementEISDataRemoved);
                    }
                }

                QueueRescale();
            });
        }

        void MeasurementEISDataRemoved(object sender, EISData eisData)
        {
            this.UIAdapter.RunOnPlotThread("Measurement remove eis data", () =>
            {
                Remove(eisData, true);
            });
        }

        void MeasurementEISDataAdded(object sender, EISData eisData)
        {
            this.UIAdapter.RunOnPlotThread("Measurement add eis data", () =>
            {
                AddEISData(eisData, false);
                QueueRescale();
            });
        }

        /// <summary>
        /// The wrapper is looked up on the plot thread when the job runs. This path passes true to
        /// RemoveCurve, unlike batch removal, and queues no rescale.
        /// </summary>
        void MeasurementCurveRemoved(object sender, Curve curve)
        {
            this.UIAdapter.RunOnPlotThread("Measurement Curve removed", () =>
            {
                RemoveCurve(FindCurveWithSettingsFromCurve(curve), true);
            });
        }

        void MeasurementCurvesAdded(object sender, Curve[] curves)
        {
            // All curves from the event share one plot-thread job and a single rescale after the
            // loop.
            this.UIAdapter.RunOnPlotThread("Measurement Curves Added", () =>
            {
                foreach (CalnoRen.Plottables.Curve curve in curves)
                {
                    this.AddCurve(curve, false);
                }

                QueueRescale();
            });
        }
    }
}
