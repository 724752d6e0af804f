using CalnoRen;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapter;
using CalnoRen.CalbeNia.Events.Wrappers;
using CalnoRen.Units;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CalnoRen.Techniques;

namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Class for generating plots of EIS data.
    /// </summary>
    public partial class CurvesGenerator<T> : PlotGenerator<T, ICurvesGenerator> , ICurvesGenerator where T : PlotGeneratorUIAdapterBase<ICurvesGenerator>, ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Collection holding the EIS data for individual scans.
        /// </summary>
        public readonly List<EISData> EISDataCollectionSingleScans = new List<EISData>();

        /// <summary>
        /// Collection holding the EIS data for combined scans.
        /// </summary>
        public readonly List<EISData> EISDataCollectionOwners = new List<EISData>();

        /// <summary>
        /// List of curves.
        /// </summary>
        public List<CurveWithSettings> CurvesAndSettings = new List<CurveWithSettings>();

        /// <summary>
        /// The currently selected curve.
        /// </summary>
        public CurveWithSettings SelectedCurve;

        /// <summary>
        /// Determines whether the selected curve is on the secondary y-axis.
        /// </summary>
        public bool SelectedCurveIsSecondaryYAxis;

        /// <summary>
        /// Adapter for the curve point labels.
        /// </summary>
        public ICurvePointLabelAdapter<T> CurvePointLabelAdapter;

        /// <summary>
        /// Adapter for the peaks.
        /// </summary>
        public IPeakAdapter<T> PeakAdapter;

        /// <summary>
        /// Adapter for selecting curve points or lines.
        /// </summary>
        public ISelectCurvePointOrLineAdapter<T> SelectCurvePointOrLineAdapter;

        /// <summary>
        /// Determines whether smart scaling is used.
        /// </summary>
        public bool SmartScaling;

        /// <summary>
        /// Creates a new instance of the <see cref="CurvesGenerator{T}"/> class.
        /// </summary>
        /// <param name="uIAdapter">The UI adapter to draw on.</param>
        /// <param name="touchScreenMode">Determines whether the plot is used on a touch screen.</param>
        /// <param name="selectCurvePointOrLineAdapter">Optional: adapter for selecting curve points or lines.</param>
        /// <param name="peakAdapter">Optional: adapter for the peaks.</param>
        /// <param name="curvePointLabelAdapter">Optional: adapter for the curve point labels.</param>
        public CurvesGenerator(T uIAdapter, bool touchScreenMode = false, ISelectCurvePointOrLineAdapter<T> selectCurvePointOrLineAdapter = null, IPeakAdapter<T> peakAdapter = null, ICurvePointLabelAdapter<T> curvePointLabelAdapter = null)
            : base(uIAdapter, touchScreenMode)
        {
            if (selectCurvePointOrLineAdapter == null)
                this.SelectCurvePointOrLineAdapter = new SelectCurvePointOrLineDefaultAdapter<T>(this);
            else
            {
                this.SelectCurvePointOrLineAdapter = selectCurvePointOrLineAdapter;
                this.SelectCurvePointOrLineAdapter.SetCurvesGenerator(this);
            }

            if (peakAdapter == null)
                this.PeakAdapter = new PeakDefaultAdapter<T>(this);
            else
            {
                this.PeakAdapter = peakAdapter;
                this.PeakAdapter.SetCurvesGenerator(this);
            }

            if (curvePointLabelAdapter == null)
                this.CurvePointLabelAdapter = new CurvePointLabelDefaultAdapter<T>(this);
            else
            {
                this.CurvePointLabelAdapter = curvePointLabelAdapter;
                this.CurvePointLabelAdapter.SetCurvesGenerator(this);
            }
        }

        /// <summary>
        /// Fires when <see cref="EISPlotMode"/> has changed.
        /// </summary>
        public event EventPlotModeChanged EISPlotModeChanged;

        /// <summary>
        /// Fires when the <see cref="EISPlotMode"/> has changed.
        /// </summary>
        protected virtual void OnEISPlotModeChanged()
        {
            this.EISPlotModeChanged?.Invoke();
        }

        internal bool _autoCartesianNyquist;
        /// <summary>
        /// Gets or sets a value that determines whether the plot automatically switches to Cartesian for Nyquist plots.
        /// </summary>
        public virtual bool AutoCartesianNyquist
        {
            get { return this._autoCartesianNyquist; }
            set
            {
                // A redraw happens only when the value changes. Cartesian is changed only if a
                // Nyquist-type mode is active now.
                if (this._autoCartesianNyquist != value)
                {
                    //Change the cartesian according to the new setting
                    if (this.EISPlotMode == EISPlotModes.YvsY || this.EISPlotMode == EISPlotModes.ZvsZ)
                        this.Cartesian = value;

                    //Redraw the plot
                    this.Redraw(true, true, true);
                }
                this._autoCartesianNyquist = value;
            }
        }

        internal enum EnumColorMode
        {
            ByMode,
            ByScan
        }

        private EnumColorMode _colorMode = EnumColorMode.ByMode;
        internal EnumColorMode ColorMode
        {
            get { return this._colorMode; }
            set
            {
                if (value != this._colorMode)
                {
                    this._colorMode = value;
                }
            }
        }
        /// <summary>
        /// Determines if the currently set mode is vs. freq or a dependent scan (Z, Y or cap)
        /// </summary>
        public bool PlotModeVsX
        {
            get
            {
                // These are the modes that plot combined owner data, not one curve set per
                // sub-scan.
                return this._eisPlotMode == EISPlotModes.ZVsFrequency || this._eisPlotMode == EISPlotModes.YYvsX || 
                    this._eisPlotMode == EISPlotModes.YvsX || this._eisPlotMode == EISPlotModes.ZPhasevsX ||
                    this._eisPlotMode == EISPlotModes.ZZvsX;
            }
        }
        private EISPlotModes _eisPlotMode;

        /// <summary>
        /// Gets the current plot mode that is being used in this instance.
        /// </summary>
        public EISPlotModes EISPlotMode
        {
            get { return this._eisPlotMode; }
            private set { this._eisPlotMode = value; }
        }

        /// <summary>
        /// Changes the plot mode for the <see cref="CurvesGenerator"/>.
        /// </summary>
        /// <param name="mode">The new plot mode</param>
        public virtual void SetEISPlotMode(EISPlotModes mode)
        {
            // Cartesian is reset first. Only the two Nyquist-type modes turn it back on, following
            // AutoCartesianNyquist.
            this.Cartesian = false;
            this.EISPlotMode = mode;
            // Each mode sets only the axes it uses, so any axis a mode does not mention keeps the
            // unit and value type from the previous mode.
            switch (mode)
            {
                case EISPlotModes.ZZvsX:
                    this.XAxisTop.ImpAxisType = EISData.EISValueType.Z;
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.ZRe;
                    this.YAxisLeft.Unit2 = new RealImpedanceUnit();
                    this.YAxisRight.ImpAxisType = EISData.EISValueType.ZIm;
                    this.YAxisRight.Unit2 = new ImaginaryImpedanceUnit();
                    this.DrawSecondaryYAxis = true;
                    this.ColorMode = EnumColorMode.ByScan;
                    break;
                case EISPlotModes.ZPhasevsX:
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Z;
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.Z;
                    this.YAxisLeft.Unit2 = new ImpedanceUnit();
                    this.YAxisRight.ImpAxisType = EISData.EISValueType.MinPhase;
                    this.YAxisRight.Unit2 = new Phase();
                    this.DrawSecondaryYAxis = true;
                    this.ColorMode = EnumColorMode.ByScan;
                    break;
                case EISPlotModes.ZvsZ:
                    this.XAxisBottom.Unit2 = new RealImpedanceUnit();
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.ZRe;
                    this.YAxisLeft.Unit2 = new ImaginaryImpedanceUnit();
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.ZIm;
                    this.DrawSecondaryYAxis = false;
                    this.Cartesian = AutoCartesianNyquist;
                    this.ColorMode = EnumColorMode.ByMode;
                    break;
                case EISPlotModes.LogZvsLogF:
                    this.XAxisBottom.Unit2 = new Log10Unit(new Hertz());
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Freq;
                    this.YAxisLeft.Unit2 = new Log10Unit(new ImpedanceUnit());
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.LogZ;
                    this.DrawSecondaryYAxis = false;
                    this.ColorMode = EnumColorMode.ByMode;
                    break;
                case EISPlotModes.LogZPhasevsLogF:
                    this.XAxisBottom.Unit2 = new Log10Unit(new Hertz());
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Freq;
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.LogZ;
                    this.YAxisLeft.Unit2 = new Log10Unit(new ImpedanceUnit());
                    this.YAxisRight.ImpAxisType = EISData.EISValueType.MinPhase;
                    this.YAxisRight.Unit2 = new Phase();
                    this.DrawSecondaryYAxis = true;
                    this.ColorMode = EnumColorMode.ByMode;
                    break;
                case EISPlotModes.YvsY:
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.YRe;
                    this.XAxisBottom.Unit2 = new RealAdmittanceUnit();
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.YIm;
                    this.YAxisLeft.Unit2 = new ImaginaryAdmittanceUnit();
                    this.DrawSecondaryYAxis = false;
                    this.Cartesian = AutoCartesianNyquist;
                    this.ColorMode = EnumColorMode.ByMode;
                    break;
                case EISPlotModes.YYvsLogF:
                    this.XAxisBottom.Unit2 = new Log10Unit(new Hertz());
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Freq;
                    this.YAxisLeft.Unit2 = new RealAdmittanceUnit();
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.YRe;
                    this.YAxisRight.Unit2 = new ImaginaryAdmittanceUnit();
                    this.YAxisRight.ImpAxisType = EISData.EISValueType.YIm;
                    this.DrawSecondaryYAxis = true;
                    this.ColorMode = EnumColorMode.ByMode;
                    break;
                case EISPlotModes.LogYvsLogF:
                    this.XAxisBottom.Unit2 = new Log10Unit(new Hertz());
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Freq;
                    this.YAxisLeft.Unit2 = new Log10Unit(new AdmittanceUnit());
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.LogY;
                    this.DrawSecondaryYAxis = false;
                    this.ColorMode = EnumColorMode.ByMode;
                    break;
                case EISPlotModes.YYvsX:
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Z;
                    this.YAxisLeft.Unit2 = new RealAdmittanceUnit();
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.YRe;
                    this.YAxisRight.Unit2 = new ImaginaryAdmittanceUnit();
                    this.YAxisRight.ImpAxisType = EISData.EISValueType.YIm;
                    this.DrawSecondaryYAxis = true;
                    this.ColorMode = EnumColorMode.ByScan;
                    break;
                case EISPlotModes.YvsX:
                    this.XAxisBottom.ImpAxisType = EISData.EISValueType.Z;
                    this.YAxisLeft.Unit2 = new AdmittanceUnit();
                    this.YAxisLeft.ImpAxisType = EISData.EISValueType.Y;
                    this.DrawSecondaryYAxis = false;
                    this.ColorMode = EnumColorMode.ByScan;
                    break;

                default:
                    //Not recognized mode was set
                    break;
            }
            // The curve list is rebuilt after the axes are set, because GenerateCurves reads the
            // new mode and AddCurve ties each curve to the current axis objects.
            RemoveAllCurves();
            ResetColors();
            this.GenerateCurvesFromEISData();
            this.OnEISPlotModeChanged();
        }

        private void GenerateCurvesFromEISData()
        {
            // Modes listed in PlotModeVsX draw one combined curve set per owner, when owners
            // exist. All other modes draw each single scan on its own.
            if (this.PlotModeVsX && this.EISDataCollectionOwners.Count > 0)
                foreach (var d in this.EISDataCollectionOwners)
                    AddCombinedEISDataCurves(d);
            else
                foreach (var scan in this.EISDataCollectionSingleScans)
                    AddSingleEISDataCurves(scan);
            // The resize runs after every rebuild, even when there are no curves.
            UIAdapter.Resize();
        }
        #region EISData Collection

        /// <summary>
        /// Removes the specfied <see cref="EISData"/> instance from this <see cref="CurvesGenerator"/>.
        /// </summary>
        /// <param name="eisData">The <see cref="EISData"/> instance to remove.</param>
        /// <param name="redraw">Determines whether the plot should be redrawn after removing.</param>
        public void Remove(EISData eisData, bool redraw = false)
        {
            //Get the scan regardless of it its a owner or not
            EISData scan = eisData;

            //Remove the scan from the lists and remove all the curves
            this.EISDataCollectionSingleScans.Remove(scan);
            this.EISDataCollectionOwners.Remove(scan);
            if (scan.HasSubScans)
            {
                scan.NewSubScanAdded -= EisdataNewSubScanAdded;
                foreach (EISDataSubScan sub in scan.GetSubScans())
                    Remove(sub);
            }
            // The curves are generated again for the current mode. Removal matches by the Curve
            // instance, so only curves equal to those already in the list are removed.
            foreach (Curve c in scan.GenerateCurves(this._eisPlotMode, false, true))
                RemoveCurve(c);

            //Only redraw if told so
            if (redraw)
                Redraw(CurveSettings.CurveSettings.AutoScaleX, CurveSettings.CurveSettings.AutoScaleY, true);
        }

        /// <summary>
        /// Adds an EIS scan to this plot object.
        /// </summary>
        /// <param name="eisData">The EIS scan to add</param>
        /// <param name="redraw">Determines whether the plot should be redrawn after adding.</param>
        public void AddEISData(EISData eisData, bool redraw = false)
        {

            //Hook event handler to this instance
            if (eisData.HasSubScans)
            {
                // An owner receives later sub-scans through this event. Every sub-scan is also
                // added as a single scan here, so that switching modes can use either collection.
                eisData.NewSubScanAdded += EisdataNewSubScanAdded;
                this.EISDataCollectionOwners.Add(eisData);
                if (this.PlotModeVsX)
                    AddCombinedEISDataCurves(eisData);
                foreach (EISDataSubScan sub in eisData.GetSubScans())
                    AddEISData(sub);
            }
            else
            {
                this.EISDataCollectionSingleScans.Add(eisData);
                AddSingleEISDataCurves(eisData);
            }

            if (redraw)
                Redraw(CurveSettings.CurveSettings.AutoScaleX, CurveSettings.CurveSettings.AutoScaleY, true);
        }

        void EisdataNewSubScanAdded(object sender, EISData.NewFreqScanEventArgs e)
        {
            // New sub-scans can arrive from another thread, so the add runs queued on the plot
            // thread.
            this.UIAdapter.RunOnPlotThread(nameof(AddEISData)+nameof(EisdataNewSubScanAdded),
                delegate { this.AddEISData(e.AddedScan); },
                enumThreadType.Miscellaneous, true);
        }

        private void AddSingleEISDataCurves(EISData eisDataScan)
        {
            Curve[] curves = eisDataScan.GenerateCurves(this._eisPlotMode, false, false);
            // A curve already in the plot is skipped, so adding the same scan again creates no
            // duplicate entries.
            for (int i = 0; i < curves.Length; i++)
                if (!this.CurvesAndSettings.Exists(delegate(CurveWithSettings cs) { return cs.InputCurve == curves[i]; }))
                {
                    AddCurve(curves[i], false, eisDataScan);
                }
        }

        private void AddCombinedEISDataCurves(EISData eisData)
        {
            // In a combined mode the bottom axis takes the owner's X unit.
            if (this.PlotModeVsX && !eisData.XUnit.Equals(this.XAxisBottom.Unit2))
                this.XAxisBottom.Unit2 = eisData.XUnit;

            Curve[] curves = eisData.GenerateCurves(this._eisPlotMode, false, false);
            for (int i = 0; i < curves.Length; i++)
                if (!this.CurvesAndSettings.Exists(delegate(CurveWithSettings cs) { return cs.InputCurve == curves[i]; }))
                {
                    AddCurve(curves[i], false, eisData);
                }
        }

        #endregion

        /// <summary>
        /// Gets the number of the curves in the current plot.
        /// </summary>
        public int CurvesCount { get { return this.CurvesAndSettings.Count; } }

        /// <summary>
        /// Releases Dispose and releases all unmanaged recources used by this instance.
        /// </summary>
        public override void Dispose()
        {
            // The handlers on the input curves are detached and the UI adapter is disposed.
            // Event subscriptions on the EIS data stay attached.
            foreach (CurveWithSettings c in this.CurvesAndSettings)
                DetachCurveHandlers(c);
            this.UIAdapter.Dispose();
        }

        private void InputCurve_Finished(object sender, Plottable.FinishedEventArgs args)
        {
            QueueRescale();
        }

        private void DetachCurveHandlers(CurveWithSettings curve)
        {
            curve.InputCurve.NewDataAdded -= InputCurve_NewDataAdded;
            curve.InputCurve.Finished -= InputCurve_Finished;
        }

        /// <summary>
        /// Set a method to the <see cref="PlotGenerator{T}"/>.
        /// </summary>
        /// <param name="method">Method associated with data</param>
        /// <param name="redraw">redraw the screen</param>
        public override void SetMethod(Method method, bool redraw = true)
        {
            // The curves are cleared before the base method is set, and the base call is made
            // without a redraw, so at most one draw happens below.
            RemoveAllCurves();
            base.SetMethod(method, false);

            if (method is ImpedimetricMethodBase)
            {
                // A frequency scan starts in Nyquist mode. A single frequency gives one point per
                // scan, so it starts in ZBode.
                if (((ImpedimetricMethodBase)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Scan)
                    this.SetEISPlotMode(EISPlotModes.ZZvsX);
                else if (((ImpedimetricMethodBase)method).FreqType == CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed)
                    this.SetEISPlotMode(EISPlotModes.LogZPhasevsLogF);  // special case. One point scan, plot bode
            }
            else
                SetEISPlotMode(EISPlotModes.None);

            if (redraw)
                DrawPlot(true);
            // SmartScaling copies the flag from the left axis of the method just set.
            this.SmartScaling = this.YAxisLeft.UseSmartScaling;
        }

        internal override void Method_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EquilibrationFinal")
            {
                if (this.Method is TimeMethod && this.YAxisLeft != null)
                {
                    var sender_tm = (TimeMethod)this.Method;
                    // When the reaction type no longer matches the left axis direction, the left
                    // axis is replaced by a new one with the flipped direction, keeping its range
                    // and its smart-scaling flag. Only the Y axis is autoscaled afterwards.
                    if (this.YAxisLeft.Direction == CurveDirection.Ascending && sender_tm.Reaction == enumReaction.Oxidation)
                    {
                        Axis axisleft = new Axis(this.Method.DefaultYUnit, CurveDirection.Descending, (float)YAxisLeft.Close2, (float)YAxisLeft.Far2, Axis.enumAxisOrientation.Left, false);
                        axisleft.UseSmartScaling = this.YAxisLeft.UseSmartScaling;
                        this.YAxisLeft = axisleft;

                        Redraw(false, true, true);
                    }
                    else if (this.YAxisLeft.Direction == CurveDirection.Descending && sender_tm.Reaction == enumReaction.Reduction)
                    {
                        Axis axisleft = new Axis(this.Method.DefaultYUnit, CurveDirection.Ascending, (float)YAxisLeft.Close2, (float)YAxisLeft.Far2, Axis.enumAxisOrientation.Left, false);
                        axisleft.UseSmartScaling = this.YAxisLeft.UseSmartScaling;
                        this.YAxisLeft = axisleft;

                        Redraw(false, true, true);
                    }
                }
            }
            else if (e.PropertyName == "TQConvectionDuration" || e.PropertyName == "TQConvectionOn")
                Redraw(false, false, true);
        }

        /// <summary>
        /// Removes a peak from the curve.
        /// </summary>
        /// <param name="peak">Peak with settings</param>
        public void RemovePeak(PeakWithSettings peak)
        {
            // This throws if the peak's curve is no longer in the list.
            this.CurvesAndSettings.Find(delegate(CurveWithSettings cs) { return cs == peak.Curve; }).Peaks.Remove(peak.Peak);
            OnPeakRemoved(peak);
        }

        /// <summary>
        /// Finds the curve settings object that holds the graphical info for the specified Curve
        /// </summary>
        /// <param name="inputCurve">Curve to find</param>
        public CurveWithSettings FindCurveWithSettingsFromCurve(Curve inputCurve)
        {
            foreach (CurveWithSettings curveWithSettings in this.CurvesAndSettings)
            {
                if (curveWithSettings.InputCurve == inputCurve)
                {
                    return curveWithSettings;
                }
            }

            return null;
        }

        /// <summary>
        /// Queues the rescale axes function to the plottinghandler
        /// </summary>
        public void QueueRescale()
        {
            // The queue key is built from the method names, which the adapter may use to merge
            // repeated requests of the same kind.
            this.UIAdapter.RunOnPlotThread(nameof(QueueRescale) + nameof(RescaleAndRedraw), RescaleAndRedraw, enumThreadType.Rescale, true);
        }

        /// <summary>
        /// Queues the redraw function to the plottinghandler
        /// </summary>
        public void QueueRedraw()
        {
            this.UIAdapter.RunOnPlotThread(nameof(QueueRedraw) + nameof(Redraw), Redraw, enumThreadType.Redraw, true);
        }

        /// <summary>
        /// Redraws plot
        /// </summary>
        public override void Redraw()
        {
            this.Redraw(false, false);
        }

        /// <summary>
        /// Redraws plot instead of AutoScale
        /// </summary>
        public void RedrawPlot()
        {
            this.Redraw(false, false, false);
        }

        private void RescaleAndRedraw()
        {
            this.Redraw(true, true, true);
        }

        /// <summary>
        /// The defaults redraw the curves without autoscaling. The parameterless override passes
        /// only the two scale flags, so it still redraws the curves.
        /// </summary>
        public void Redraw(bool autoscaleX = false, bool autoscaleY = false, bool redrawCurves = true)
        {
            if (this.CurvesAndSettings.Count > 0)
            {
                // The full draw path runs unless the UI adapter is panning or scaling and also
                // overrides this generator's scaling and panning. In that case only the plot frame
                // is drawn and the pan or zoom event is raised, so the adapter can draw the moving
                // view itself.
                if (!this.UIAdapter.IsPanning || 
                    (this.UIAdapter.IsPanning && !this.UIAdapter.OverridesCurvesGeneratorScalingAndOrPanning))
                {
                    if (!this.UIAdapter.IsScaling ||
                        (this.UIAdapter.IsScaling && !this.UIAdapter.OverridesCurvesGeneratorScalingAndOrPanning))
                    {
                        if (autoscaleX)
                        {
                            AutoScaleAxis(this.XAxisBottom);
                            if (this.DrawSecondaryXAxis) AutoScaleAxis(this.XAxisTop);
                        }
                        if (autoscaleY)
                        {
                            AutoScaleAxis(this.YAxisLeft);
                            if (this.DrawSecondaryYAxis) AutoScaleAxis(this.YAxisRight);
                        }
                        // Cartesian matching runs only after an autoscale, because autoscaling
                        // sets each axis on its own and undoes the equal scaling.
                        if ((autoscaleY || autoscaleX) && this.Cartesian)
                            this.MakeCartesian();

                        DrawPlot(false);

                        if (redrawCurves == true)
                        {
                            foreach (CurveWithSettings curveWithSettings in this.CurvesAndSettings)
                            {
                                // The selected curve is skipped in this pass and drawn last, so it
                                // lies on top of all other curves.
                                if (curveWithSettings.Visible && curveWithSettings != this.SelectedCurve && curveWithSettings.IsInPlot)
                                    DrawCurve(curveWithSettings);
                            }
                            if (this.SelectedCurve != null && this.SelectedCurve.Visible && this.SelectedCurve.IsInPlot)
                                DrawCurve(this.SelectedCurve);

                            if (this.Method != null)
                            {
                                //Draw limit lines
                                if (this.Method.UseLimitMinValue)
                                {
                                    // The limit line only needs a screen Y. The X passed here is
                                    // 0, and the line is stretched from the left axis offset to
                                    // the right edge of the plot area.
                                    PointF pp = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0, this.Method.LimitMinValue, this.XAxisBottom, this.YAxisLeft, this.UIAdapter.Size, this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset);
                                    this.UIAdapter.DrawLineCurvesCanvas(
                                        new PointF(this.UIAdapter.LeftAxisOffset, pp.Y), new PointF(this.UIAdapter.Width - this.UIAdapter.RightAxisOffset, pp.Y), CurveColors.LimitValueColor, true);
                                }
                                if (this.Method.UseLimitMaxValue)
                                {
                                    PointF pp = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0, this.Method.LimitMaxValue, this.XAxisBottom, this.YAxisLeft, this.UIAdapter.Size, this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset);
                                    this.UIAdapter.DrawLineCurvesCanvas(
                                        new PointF(this.UIAdapter.LeftAxisOffset, pp.Y), new PointF(this.UIAdapter.Width - this.UIAdapter.RightAxisOffset, pp.Y), CurveColors.LimitValueColor, true);
                                }
                            }

                            OnDrawing();
                        }
                    }
                    else  //if Scaling and the UIAdapter overrides the CurvesGenerators Scaling && Panning
                    {
                        DrawPlot(false);
                        OnDrawingWhilePanningOrZooming();
                    }
                }
                else  //if Panning and the UIAdapter overrides the CurvesGenerators Panning && Scaling  
                {
                    DrawPlot(false);
                    OnDrawingWhilePanningOrZooming();
                }
            }
            else
            {
                // With no curves, only the empty frame is drawn, and the pan or zoom event is
                // raised instead of Drawing.
                DrawPlot(false);
                OnDrawingWhilePanningOrZooming();
            }

            // The canvas is rendered on every path, including the pan and zoom paths.
            this.UIAdapter.RenderCanvas();
        }

        private void AutoScaleAxis(Axis axis)
        {
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (CurveWithSettings curveWithSettings in this.CurvesAndSettings)
            {
                if(!curveWithSettings.IsInPlot)
                    continue;
                if (curveWithSettings.XAxis == axis || curveWithSettings.YAxis == axis)
                {
                    // Curves with three or fewer points, hidden curves and curves not in the plot
                    // are ignored. If none is left, the axis keeps its current Min2 and Max2.
                    if (curveWithSettings.NPoints > 3)
                    {
                        if (curveWithSettings.Visible)
                        {
                            float curveMin = (float)(axis.IsHorizontal ? curveWithSettings.MinX : curveWithSettings.MinY);
                            float curveMax = (float)(axis.IsHorizontal ? curveWithSettings.MaxX : curveWithSettings.MaxY);
                            if (curveMin < min) min = curveMin;
                            if (curveMax > max) max = curveMax;
                        }
                    }
                }
            }

            min = min == float.MaxValue ? (float)axis.Min2 : min;
            max = max == float.MinValue ? (float)axis.Max2 : max;


            // A flat range is widened by a tenth of the axis prefix factor on each side. For
            // example, with factor 1 and all values at 5, the axis becomes 4.9 to 5.1. A range of
            // exactly zero becomes -1 to 1 instead, whatever the prefix.
            if (min == max && min != 0)
            {
                min -= (float)(axis.CurrentPrefix.Factor * 0.1);
                max += (float)(axis.CurrentPrefix.Factor * 0.1);
            }
            else if (min == max && min == 0)
            {
                min -= 1;
                max += 1;
            }

                axis.SetAxisValues(min, max);


            // Smart scaling runs after SetAxisValues and is given the same min and max, so it can
            // round the range it was given.
            if (axis.UseSmartScaling)
                axis.SmartScale2(min, max);

            // Every autoscale stores the new axis position on the method.
            SavePlotPositionToMethod();
        }

        private void RescaleForNewPoint(Axis axis, double min, double max)
        {
            // The margin is a fifth of the new span, added only on the sides that actually grew.
            // For example, axis 0..10 with a new max of 15 gives extra 3, so the range becomes
            // 0..18. The min side stays at 0 because it equals Min2.
            double extra = Math.Abs(min - max) / 5;
            if (min != axis.Min2)
                min -= extra;
            if (max != axis.Max2)
                max += extra;
            // A NaN data value makes min or max NaN. In that case the axis is left as it was,
            // instead of being smart-scaled to NaN.
            if (double.IsNaN(min) || double.IsNaN(max))
                return;
            axis.SmartScale2(min, max);

            SavePlotPositionToMethod();
        }

        internal Axis GetXAxis(Curve.EnumXAxis xaxis)
        {
            return xaxis == Curve.EnumXAxis.Top ? this.XAxisTop : this.XAxisBottom;
        }

        internal Axis GetYAxis(Curve.EnumYAxis yaxis)
        {
            return yaxis == Curve.EnumYAxis.Left ? this.YAxisLeft : this.YAxisRight;
        }

        /// <summary>
        /// Add curve to plot.
        /// </summary>
        /// <param name="curve">Curve to add</param>
        /// <param name="redraw">Redraw plot?</param>
        /// <param name="eisDataOwner">Optional: The parent EISData for this curve to link them together for future reference.</param>
        public void AddCurve(Curve curve, bool redraw = true, EISData eisDataOwner = null)
        {
            CurveWithSettings curveWithSettings = new CurveWithSettings(curve,
                curve.XAxis == Curve.EnumXAxis.Bottom ? this.XAxisBottom : this.XAxisTop,
                curve.YAxis == Curve.EnumYAxis.Left ? this.YAxisLeft : this.YAxisRight, eisDataOwner);

            AddCurve(curveWithSettings, redraw);
        }
        /// <summary>
        /// Add curvewithsettings to plot.
        /// </summary>
        /// <param name="curve">Curve to add</param>
        /// <param name="redraw">Redraw plot?</param>
        public void AddCurve(CurveWithSettings curve, bool redraw = true)
        {
            if (!this.CurvesAndSettings.Contains(curve))
            {
                // A colour is taken only when the curve is new. RemoveCurve hands it back with
                // ReclaimColor, and RemoveAllCurves resets the whole pool.
                curve.CurveColor = GetNextColor();
                this.CurvesAndSettings.Add(curve);
                // The secondary axes are switched on when a curve uses them, but adding a curve
                // never switches them off.
                this.DrawSecondaryXAxis = this.DrawSecondaryXAxis || curve.XAxis == this.XAxisTop;
                this.DrawSecondaryYAxis = this.DrawSecondaryYAxis || curve.YAxis == this.YAxisRight || this.DrawSecondaryYAxis;

                List<CurveWithSettings> cs = new List<CurveWithSettings>();
                cs.Add(curve);
                OnCurvesAdded(cs);

                curve.InputCurve.NewDataAdded += InputCurve_NewDataAdded;
                // Both handlers are detached again when the curve is removed.
                curve.InputCurve.Finished += InputCurve_Finished;

                // Each new curve becomes the selected curve, which can also set the axis units and
                // directions to match it.
                SetSelectedCurve(curve, false);
                // Only curves without an EIS owner go through the unit check, because EIS curves
                // take their axes from the plot mode.
                if(curve.EISDataOwner == null)
                    HideCurvesOnDifferentAxes(curve);

                if (redraw)
                    Redraw(true, true, true);
            }
        }

        /// <summary>
        /// Hides all previously selected curves that do not share both axis units with the new <see cref="SelectedCurve"/>.  
        /// </summary>
        /// <param name="selectedCurve"></param>
        public void HideCurvesOnDifferentAxes(CurveWithSettings selectedCurve)
        {
            // The check reads SelectedCurve, not the parameter. Callers are expected to have
            // selected the curve first, as AddCurve does. With SelectedCurve null this would
            // throw.
            if(this.SelectedCurve.EISDataOwner == null)
            {
                foreach (CurveWithSettings c in this.CurvesAndSettings)
                {
                    if (c.EISDataOwner == null)
                    {
                        // A curve stays in the plot only if both its X unit and its Y unit match
                        // the units on the axes of the given curve. The event is raised for every
                        // curve checked, whether it is shown or hidden.
                        if (!object.Equals(GetXAxis(selectedCurve.InputCurve.XAxis).Unit2, c.InputCurve.XUnit) ||
                            !object.Equals(GetYAxis(selectedCurve.InputCurve.YAxis).Unit2, c.InputCurve.YUnit))
                        {
                            c.IsInPlot = false;
                            OnShowCurvesOnSameAxes(c);
                        }
                        else
                        {
                            c.IsInPlot = true;
                            OnShowCurvesOnSameAxes(c);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// If needed, initializes the x or y axis for a given curve and set the axis unit for both axes.
        /// </summary>
        /// <param name="c">The curve of which the axes should be initialized.</param>
        /// <returns>Returns true if any axis was (re)initialized, false if no changes were made.</returns>
        public bool SetAxesForCurve(Curve c)
        {
            bool hadToInitializeAxis = false;
            // Only axes whose unit differs are changed. The return value tells the caller whether
            // any unit was replaced.
            if (!object.Equals(GetXAxis(c.XAxis).Unit2, c.XUnit))
            {
                GetXAxis(c.XAxis).Unit2 = c.XUnit;
                hadToInitializeAxis = true;
            }
            if (!object.Equals(GetYAxis(c.YAxis).Unit2, c.YUnit))
            {
                GetYAxis(c.YAxis).Unit2 = c.YUnit;
                hadToInitializeAxis = true;
            }
            return hadToInitializeAxis;
        }

        private void InputCurve_NewDataAdded(object sender, Data.ArrayDataAddedEventArgs e)
        {
            CurveWithSettings cws = this.FindCurveWithSettingsFromCurve((Curve)sender);
            if (cws != null)
            {
                if (cws.Visible && cws.IsInPlot)
                {
                    int startIndex = e.StartIndex; //from
                    int count = e.Count;
                    // This steps back one point so the new segment is drawn joined to the last
                    // point already on screen. For example, StartIndex 10 with Count 5 becomes 9
                    // with 6. A first batch, starting at 0, has no earlier point to join.
                    if (startIndex > 0)
                    {
                        startIndex--;
                        count++;
                    }
                    // The X values are read with the curve's XOffset, and the Y values with 0.
                    double[] xData = cws.InputCurve.XAxisDataArray.GetValues(cws.InputCurve.XOffset, startIndex, count);
                    double[] yData = cws.InputCurve.YAxisDataArray.GetValues(0, startIndex, count);

                    // The data arrays are copied out here, on the event's thread. Only the drawing
                    // is queued to the plot thread, so it uses the values as they were when the
                    // event fired.
                    UIAdapter.RunOnPlotThreadUnsafe(nameof(UIAdapter.DrawLinesCurvesCanvas),
                        delegate
                        {
                            DrawCurvePoints(xData, yData, cws.XAxis, cws.YAxis, cws.CurveColor, cws.InputCurve.Appearance.SymbolType);
                        }, enumThreadType.DrawCurvePoints, true);
                }
            }
        }

        private void DrawCurve(CurveWithSettings curve)
        {
            bool showCurvePointSymbols = CurveSettings.CurveSettings.ShowCurvePointSymbols; //this can be overridden by curves marked to show symbols
            bool noLine = CurveSettings.CurveSettings.HideCurveLine;

            double[] x = curve.GetXValues();
            double[] y = curve.GetYValues();

            // Only the common length of the X and Y arrays is drawn. Points where either value is
            // NaN are left out, and the line joins across the gap.
            int n = x.Length < y.Length ? x.Length : y.Length;

            List<PointF> pp = new List<PointF>(n);

            for (int i = 0; i < n; i++)
            {
                if (!double.IsNaN(x[i]) && !double.IsNaN(y[i]))
                {
                    pp.Add(PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(x[i], y[i], curve.XAxis, curve.YAxis,
                        this.UIAdapter.Size, this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset));
                }
            }

            // Curves marked NoDots never show symbols and always keep their line, whatever the
            // global settings are.
            this.DrawCurveLines(curve.CurveColor, pp, curve.InputCurve.Appearance.SymbolType, (showCurvePointSymbols && !curve.NoDots), (noLine && !curve.NoDots));

            OnDrawingCurve(curve);
        }
        private void DrawCurveLines(CurveColors color, List<PointF> points, CalnoRen.Plottables.VisualSettings.Symbol symbolType, bool withSymbols, bool noLine)
        {
            if (!noLine)
                this.UIAdapter.DrawLinesCurvesCanvas(points, color);

            // Symbols are drawn whenever the line is hidden, so a curve is never drawn with
            // neither line nor symbols.
            if (withSymbols || noLine)
            {
                bool filled = false;
                // Each symbol is a 10×10 pixel box centred on the point. Integer halving gives an
                // offset of 5.
                Size symbolSize = new Size(10, 10);
                foreach (PointF p in points)
                {
                    if (symbolType == CalnoRen.Plottables.VisualSettings.Symbol.Circle)
                    {
                        this.UIAdapter.DrawEllipseCurvesCanvas(new RectangleF(Convert.ToInt32(Math.Round((float)(p.X - symbolSize.Width / 2))), Convert.ToInt32(Math.Round((float)(p.Y - symbolSize.Height / 2))), symbolSize.Width, symbolSize.Height), color, PlotColors.None, filled);
                    }
                    else if (symbolType == CalnoRen.Plottables.VisualSettings.Symbol.Square)
                    {
                        this.UIAdapter.DrawRectangleCurvesCanvas(
                            new Rectangle(Convert.ToInt32(Math.Round((float)(p.X - symbolSize.Width / 2))), Convert.ToInt32(Math.Round((float)(p.Y - symbolSize.Height / 2))), symbolSize.Width, symbolSize.Height), color, PlotColors.None, filled);
                    }
                    else if (symbolType == CalnoRen.Plottables.VisualSettings.Symbol.Triangle)
                    {
                        // The outline repeats its first vertex so that the drawn lines close the
                        // shape. That is why the triangle has 4 points and the diamond has 5.
                        List<PointF> triangle = new List<PointF>(4);
                        triangle.Add(new PointF(p.X - symbolSize.Width / 2 + 0, p.Y - symbolSize.Height / 2 + symbolSize.Height));
                        triangle.Add(new PointF(p.X - symbolSize.Width / 2 + symbolSize.Width / 2, p.Y - symbolSize.Height / 2 + 0));
                        triangle.Add(new PointF(p.X - symbolSize.Width / 2 + symbolSize.Width, p.Y - symbolSize.Height / 2 + symbolSize.Height));
                        triangle.Add(new PointF(p.X - symbolSize.Width / 2 + 0, p.Y - symbolSize.Height / 2 + symbolSize.Height));
                        this.UIAdapter.DrawLinesCurvesCanvas(triangle, color);
                    }
                    else if (symbolType == CalnoRen.Plottables.VisualSettings.Symbol.Diamond)
                    {
                        List<PointF> diamond = new List<PointF>(5);
                        diamond.Add(new PointF(p.X - symbolSize.Width / 2 + 0, p.Y - symbolSize.Height / 2 + symbolSize.Height / 2));
                        diamond.Add(new PointF(p.X - symbolSize.Width / 2 + symbolSize.Width / 2, p.Y - symbolSize.Height / 2 + 0));
                        diamond.Add(new PointF(p.X - symbolSize.Width / 2 + symbolSize.Width, p.Y - symbolSize.Height / 2 + symbolSize.Height / 2));
                        diamond.Add(new PointF(p.X - symbolSize.Width / 2 + symbolSize.Width / 2, p.Y - symbolSize.Height / 2 + symbolSize.Height));
                        diamond.Add(new PointF(p.X - symbolSize.Width / 2 + 0, p.Y - symbolSize.Height / 2 + symbolSize.Height / 2));
                        this.UIAdapter.DrawLinesCurvesCanvas(diamond, color);
                    }
                }
            }
        }
        

        /// <summary>
        /// Removes a curve from the plot.
        /// </summary>
        /// <param name="curve">Curve to be removed.</param>
        /// <param name="redraw">Redraw plot.</param>
        public void RemoveCurve(Curve curve, bool redraw = false)
        {
            RemoveCurve(this.CurvesAndSettings.Find(delegate(CurveWithSettings cur) { return cur.InputCurve == curve; }), redraw);
        }

        /// <summary>
        /// Removes a curve from the plot.
        /// </summary>
        /// <param name="curve">Curve to be removed.</param>
        /// <param name="redraw">Redraw plot.</param>
        public void RemoveCurve(CurveWithSettings curve, bool redraw = false)
        {
            // Null, and curves not in this plot, are ignored, so removing twice does nothing.
            if (curve != null && this.CurvesAndSettings.Contains(curve))
            {
                
                this.CurvesAndSettings.Remove(curve);
                DetachCurveHandlers(curve);
                // The colour is reclaimed before the event, so event handlers see the pool with
                // this colour free again.
                ReclaimColor(curve.CurveColor);
                OnCurveRemoved(curve);

                //Select a curve that is visible, else the last one in the list
                if (curve == SelectedCurve)
                {
                    if (this.CurvesAndSettings.Count > 0)
                    {
                        bool foundVisisble = false;
                        // The loop runs all the way down to index 0 without breaking. Each visible
                        // curve it meets replaces the earlier choice, so the curve finally
                        // selected is the visible one with the lowest index.
                        for (int i = this.CurvesAndSettings.Count - 1; i > -1; i--)
                        {
                            if (this.CurvesAndSettings[i].Visible)
                            {
                                foundVisisble = true;
                                this.SetSelectedCurve(this.CurvesAndSettings[i], false);
                            }
                        }
                        // If no remaining curve is visible, the last curve in the list is selected
                        // anyway, so SelectedCurve stays non-null while any curve exists.
                        if (!foundVisisble)
                            this.SetSelectedCurve(this.CurvesAndSettings[this.CurvesAndSettings.Count - 1], false);
                    }
                    else
                        this.SetSelectedCurve(null, false);
                }

                if (redraw)
                    Redraw(CurveSettings.CurveSettings.AutoScaleX, CurveSettings.CurveSettings.AutoScaleY, true);
            }
        }

        /// <summary>
        /// Removes all curves from the plot.
        /// </summary>
        public void Clear()
        {
            // Clear also drops the EIS scan collections, so a later mode switch regenerates
            // nothing. RemoveAllCurves keeps them.
            EISDataCollectionSingleScans.Clear();
            EISDataCollectionOwners.Clear();
            this.RemoveAllCurves();
        }

        /// <summary>
        /// Removes all curves from the plot.
        /// </summary>
        public void RemoveAllCurves()
        {
            ResetColors();
            // The colours are reset and the list is cleared without raising CurveRemoved for each
            // curve. Only PlotCleared is raised.
            foreach (CurveWithSettings c in this.CurvesAndSettings)
                DetachCurveHandlers(c);
            this.CurvesAndSettings.Clear();
            this.SetSelectedCurve(null, false);
            // The selected axis goes back to the left one, because SetSelectedCurve(null) does not
            // change it.
            this.YAxisSelected = this.YAxisLeft;
            
            OnPlotCleared();
        }

        /// <summary>
        /// Marks the curve with the highlight color.
        /// </summary>
        /// <param name="curve">Curve to mark</param>
        /// <param name="redraw">Redraw plot.</param>
        public void SetSelectedCurve(CurveWithSettings curve, bool reDraw = true)
        {
            if (this.SelectedCurve != curve)
            {
                this.SelectedCurve = curve;


                if (curve != null)
                {
                        // Changing the curve always moves the selected Y axis to the curve's Y
                        // axis. XAxisSelected is not assigned here.
                        if (this.YAxisSelected != curve.YAxis || this.XAxisSelected != curve.XAxis)
                            this.YAxisSelected = curve.YAxis;
                        if (curve.EISDataOwner == null)
                            this.SetAxesForCurve(curve.InputCurve);
                        //Makes IvsE curves to display in xy and -x-y negative direction
                        if (this.YAxisSelected.Unit2 is MicroAmpere && XAxisSelected.Unit2 is Volt)
                        {
                            this.XAxisSelected.Direction = this.YAxisSelected.Direction = CalnoRen.CalbeNia.Plot.CurveSettings.PlotSettings.InvertAxesWhenPlottingIvsE ? CurveDirection.Descending : CurveDirection.Ascending;
                        }
                        else
                            this.XAxisSelected.Direction = this.YAxisSelected.Direction = CurveDirection.Ascending;
                }
                this.OnSelectedCurveChanged(curve);
                if (reDraw)
                    this.Redraw(false, false, true);
            }
        }

        /// <summary>
        /// Sets the visibility of a curve.
        /// </summary>
        /// <param name="curve">Curve to hide</param>
        /// <param name="visible">Visible</param>
        /// <param name="redraw">Redraw Plot.</param>
        /// <returns></returns>
        public bool SetCurveVisibility(CurveWithSettings curve, bool visible, bool redraw = true)
        {
            bool autoScaled = true;
            if (curve.Visible != visible)
            {
                curve.Visible = visible;

                if (curve.EISDataOwner == null)
                {
                    // The return value is false when the curve's units differ from the current
                    // axes' units. It is true for EIS curves and when the visibility does not
                    // change.
                    if (!(object.Equals(GetXAxis(curve.InputCurve.XAxis).Unit2, curve.InputCurve.XUnit)) || !(object.Equals(GetYAxis(curve.InputCurve.YAxis).Unit2, curve.InputCurve.YUnit)))
                    {
                        autoScaled = false;
                    }
                    else
                        autoScaled = true;
                }

                //This is faster than using LINQ
                if (this.CurvesAndSettings.Contains(curve))
                {
                    OnCurveVisibilityChanged(curve);

                    if(redraw)
                        Redraw(true, true, true);
                }
                return autoScaled;
            }
            return true;
        }

        /// <summary>
        /// Returns the nearest curve given x and y screen coordinates.
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y Coordinate</param>
        /// <param name="index">Out datapoint index of the curve.</param>
        /// <returns>Nearest curve</returns>
        public CurveWithSettings GetNearestCurve(int x, int y, ref int index)
        {
            index = -1;
            if (this.CurvesAndSettings.Count > 0)
            {
                int distance1 = 0;
                int distance2 = int.MaxValue;
                int datapointIndex1 = 0;
                int datapointIndex2 = 0;

                CurveWithSettings curveWithSettings2 = null;
                // The same search is used for both candidates. When the secondary Y axis is drawn,
                // the second call looks at the same curves and gives the same distance, so the tie
                // rule below picks the result.
                CurveWithSettings closestCurve = GetNearestCurve(x, y, ref datapointIndex1, ref distance1);
                if (this.DrawSecondaryYAxis)
                {
                    curveWithSettings2 = GetNearestCurve(x, y, ref datapointIndex2, ref distance2);
                }
                if (distance1 < distance2)
                {
                    index = datapointIndex1;
                    return closestCurve;
                }
                else
                {
                    index = datapointIndex2;
                    return curveWithSettings2;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest curve given x and y screen coordinates.
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="index">Datapoint index of the curve.</param>
        /// <param name="distance">distance to curve datapoint from x and y.</param>
        /// <returns>Nearest curve.</returns>
        public CurveWithSettings GetNearestCurve(int x, int y, ref int index, ref int distance)
        {
            distance = int.MaxValue;
            index = -1;
            if (this.CurvesAndSettings.Count > 0)
            {
                int distanceTemp = int.MaxValue;
                int indexTemp = -1;
                CurveWithSettings closestCurve = null;
                foreach (CurveWithSettings curve in this.CurvesAndSettings)
                {
                    // Only visible curves with more than three points are considered, which
                    // matches the rule used for autoscaling.
                    if (curve.NPoints > 3 && curve.Visible)
                    {
                        bool dummy = false;
                        indexTemp = GetNearestDatapoint(curve, x, y, ref distanceTemp, ref dummy);
                        // distanceTemp is not reset between curves. For a curve with no points it
                        // keeps the previous curve's value, which is already no smaller than
                        // distance, so that curve cannot win.
                        if (distanceTemp < distance)
                        {
                            distance = distanceTemp;
                            index = indexTemp;
                            closestCurve = curve;
                        }
                    }
                }
                return closestCurve;
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest datapoint in a curve given screen coordinates
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="distance">Distance from curve to x, y</param>
        /// <returns>index of nearest point</returns>
        public int GetNearestDatapoint(CurveWithSettings curve, int x, int y, ref int distance, ref bool secondaryYAxis)
        {
            int indexOfMinValue = -1;
            int currentDistance = int.MaxValue;
            // For a curve with no points this returns -1 and leaves distance as it was.
            for (int i = 0; i < curve.NPoints; i++)
            {
                PointF p = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(curve.GetXValue(i), curve.GetYValue(i), curve.XAxis, curve.YAxis, this.UIAdapter.Size,
                                                                                                            this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset);
                // The distance is the pixel distance truncated to an int. The first point at the
                // smallest distance wins ties.
                int tempDistance = (int)Math.Sqrt(Math.Pow(Math.Abs(p.X - x), 2) + Math.Pow(Math.Abs(p.Y - y), 2));
                if (tempDistance < currentDistance)
                {
                    currentDistance = tempDistance;
                    distance = tempDistance;
                    indexOfMinValue = i;
                }
            }
            return indexOfMinValue;
        }

        /// <summary>
        /// Is generated when a peak has been removed for a curve.
        /// </summary>
        public event EventPeakRemoved PeakRemoved;

        private void OnPeakRemoved(PeakWithSettings peak)
        {
            if (this.PeakRemoved != null)
                this.PeakRemoved(peak);
        }

        /// <summary>
        /// Is generated when a curve has been added to the plot.
        /// </summary>
        public event EventCurvesAdded CurvesAdded;

        private void OnCurvesAdded(List<CurveWithSettings> curve)
        {
            if (this.CurvesAdded != null)
                this.CurvesAdded(curve);
        }

        /// <summary>
        /// Is generated when a curve has been removed from the plot.
        /// </summary>
        public event EventCurveChanged CurveRemoved;

        private void OnCurveRemoved(CurveWithSettings curve)
        {
            if (this.CurveRemoved != null)
                this.CurveRemoved(curve);
        }

        /// <summary>
        /// Is generated when a curve has been hidden from the plot.
        /// </summary>
        public event EventCurveChanged CurveVisibilityChanged;

        private void OnCurveVisibilityChanged(CurveWithSettings curve)
        {
            if (this.CurveVisibilityChanged != null)
                this.CurveVisibilityChanged(curve);
        }

        /// <summary>
        /// Is generated when a curve is shown on the same axes.
        /// </summary>
        public event EventShowCurvesSameAxes ShowCurvesOnSameAxes;

        private void OnShowCurvesOnSameAxes(CurveWithSettings curve)
        {
            if (this.ShowCurvesOnSameAxes != null)
                this.ShowCurvesOnSameAxes(curve);
        }

        /// <summary>
        /// Is generated when a new curve is selected.
        /// </summary>
        public event EventSelectedCurveChanged SelectedCurveChanged;

        private void OnSelectedCurveChanged(CurveWithSettings curve)
        {
            if (this.SelectedCurveChanged != null)
                this.SelectedCurveChanged(curve);
        }

        /// <summary>
        /// Is generated when a curve is being drawed.
        /// </summary>
        public event EventCurveChanged DrawingCurve;

        private void OnDrawingCurve(CurveWithSettings curve)
        {
            if (this.DrawingCurve != null)
                this.DrawingCurve(curve);
        }

        /// <summary>
        /// Live draws curve data points onto the graph.
        /// </summary>
        /// <param name="x">X data points</param>
        /// <param name="y">Y data points</param>
        /// <param name="xAxis"></param>
        /// <param name="yAxis"></param>
        /// <param name="color"></param>
        /// <param name="symbolType"></param>
        public void DrawCurvePoints(double[] x, double[] y, Axis xAxis, Axis yAxis, CurveColors color, VisualSettings.Symbol symbolType)
        {
            List<PointF> points = new List<PointF>(x.Length);
            // Starting the min and max at the axis limits means the values compared below only
            // differ from Min2 or Max2 when a point lies outside the range. RescaleForNewPoint
            // depends on this to tell which side moved.
            double minX = xAxis.Min2, maxX = xAxis.Max2, minY = yAxis.Min2, maxY = yAxis.Max2;

            for (int i = 0; i < x.Length; i++)
            {
                minX = Math.Min(minX, x[i]);
                maxX = Math.Max(maxX, x[i]);
                minY = Math.Min(minY, y[i]);
                maxY = Math.Max(maxY, y[i]);
            }

            // If any new point falls outside the current axis range, nothing is drawn here. Both
            // axes are widened, and a full redraw is queued to repaint every curve on the new
            // scale.
            if (minX < xAxis.Min2 || maxX > xAxis.Max2 || minY < yAxis.Min2 || maxY > yAxis.Max2)
            {
                this.RescaleForNewPoint(xAxis, minX, maxX);
                this.RescaleForNewPoint(yAxis, minY, maxY);
                QueueRedraw();
            }
            else
            {
                for (int i = 0; i < x.Length; i++)
                {
                    if (!double.IsNaN(x[i]) && !double.IsNaN(y[i]))
                    {
                        PointF p = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(x[i], y[i], xAxis, yAxis, this.UIAdapter.Size, this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset);
                        points.Add(p);
                    }
                }
                DrawCurveLines(color, points, symbolType, (CurveSettings.CurveSettings.ShowCurvePointSymbols), CurveSettings.CurveSettings.HideCurveLine);
                // The canvas is rendered only when no other point-drawing job is waiting. A batch
                // that is still queued will render when it finishes, which avoids showing a
                // half-updated canvas.
                if(!this.UIAdapter.IsThreadQueued(enumThreadType.DrawCurvePoints))  
                    this.UIAdapter.RenderCanvas();  //if we did not rescale we might render too early 
            }
        }

        /// <summary>
        /// Get or sets a value that determines whether the plot should draw the origins.
        /// </summary>
        /// <param name="showOrigins">Show origins</param>
        /// <param name="redraw">Redraw plot.</param>
        public override void SetShowOrigins(bool showOrigins, bool redraw = true)
        {
            base.SetShowOrigins(showOrigins, false);
            if (redraw)
                Redraw(false, false, true);
        }

        /// <summary>
        /// Shows or hide grid lines.
        /// </summary>
        /// <param name="showGrid">Show grid</param>
        /// <param name="redraw">Redraw plot</param>
        public override void SetShowGrid(bool showGrid, bool redraw = true)
        {
            base.SetShowGrid(showGrid, false);
            if (redraw)
                Redraw(false, false, true);
        }

        /// <summary>
        /// Gets or sets a value that determines whether the x-axes of IvsE curves should be inverted when plotting them.
        /// </summary>
        public bool InvertAxesWhenPlottingIvsE
        {
            get
            {
                // This reads true only when the left Y axis, the right Y axis and the bottom X
                // axis are all Negative.
                if (this.YAxisLeft.Direction == CurveDirection.Descending &&
                    this.YAxisRight.Direction == CurveDirection.Descending &&
                    this.XAxisBottom.Direction == CurveDirection.Descending)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Sets the <see cref="InvertAxesWhenPlottingIvsE"/>.
        /// </summary>
        /// <param name="invertAxesWhenPlottingIvsE">Invert axis when plotting IvsE</param>
        /// <param name="redraw">Redraw plot</param>
        public void SetInvertAxesWhenPlottingIvsE(bool invertAxesWhenPlottingIvsE, bool redraw = true)
        {
            if (invertAxesWhenPlottingIvsE)
            {
                this.YAxisLeft.Direction = CurveDirection.Descending;
                this.YAxisRight.Direction = CurveDirection.Descending;
                this.XAxisBottom.Direction = CurveDirection.Descending;
            }
            else
            {
                this.YAxisLeft.Direction = CurveDirection.Ascending;
                this.YAxisRight.Direction = CurveDirection.Ascending;
                this.XAxisBottom.Direction = CurveDirection.Ascending;
            }

            if (redraw)
                this.Redraw(true, true, true);

        }

        /// <summary>
        /// Sets the <see cref="SmartScaling"/>
        /// </summary>
        /// <param name="smartScaling">Enable or disable smart scaling</param>
        /// <param name="redraw">Redraw plot</param>
        public void SetUseSmartScaling(bool smartScaling, bool redraw = true)
        {
            this.SmartScaling = smartScaling;
            this.YAxisLeft.UseSmartScaling = smartScaling;
            this.YAxisRight.UseSmartScaling = smartScaling;

            if (redraw)
                this.Redraw(true, true, true);
        }

        /// <summary>
        /// Gets a value that determines wether the plot allows inverted axes
        /// </summary>
        public bool AllowInvertedAxes { get { return !CurveSettings.CurveSettings.NoInvertedAxes; } }

        /// <summary>
        /// Sets the <see cref="AllowInvertedAxes"/>.
        /// </summary>
        /// <param name="allowInvertedAxes">Allow inverted axes</param>
        /// <param name="redraw">Redraw plot</param>
        public void SetAllowInvertedAxes(bool allowInvertedAxes, bool redraw = true)
        {
            CurveSettings.CurveSettings.NoInvertedAxes = !allowInvertedAxes;

            if (redraw)
                Redraw(false, false, true);
        }

        private bool _Cartesian = false;

        /// <summary>
        /// Gets or sets value that determines whether the plot is in Cartesian mode, where the mVs are equal on each axis.
        /// </summary>
        public bool Cartesian { get { return this._Cartesian; } set { this._Cartesian = value; } }

        internal void MakeCartesian()
        {
            double plotWidth = this.UIAdapter.Width - this.UIAdapter.LeftAxisOffset - this.UIAdapter.RightAxisOffset;
            double plotHeight = this.UIAdapter.Height - this.UIAdapter.TopAxisOffset - this.UIAdapter.BottomAxisOffset;
            // Each range is the span the other axis would need to have the same units per pixel.
            // For example, with a 400×200 plot area, X span 10 and Y span 4, rangeForHeight is
            // 4/200*400 = 8 and rangeForWidth is 10/400*200 = 5.
            double rangeForWidth = this.XAxisBottom.Dist2 / plotWidth * plotHeight;
            double rangeForHeight = this.YAxisLeft.Dist2 / plotHeight * plotWidth;

            // Only one axis is changed: the one with fewer units per pixel. Its far end is moved to
            // Close2 plus the matched range, and its minimum stays where it was. In the example
            // above, X spans 10 and Y spans 4, so Y becomes Close2 to Close2+5.
            if (this.XAxisBottom.Dist2 / plotWidth < this.YAxisLeft.Dist2 / plotHeight)
            {
                this.XAxisBottom.SetAxisValues(XAxisBottom.Min2, this.XAxisBottom.Close2 + rangeForHeight);
            }
            else
            {
                this.YAxisLeft.SetAxisValues(YAxisLeft.Min2, this.YAxisLeft.Close2 + rangeForWidth);
            }
        }

        internal void DrawCartesianIcon()
        {
        }

        /// <summary>
        /// Gets a value that determines whether curve point symbols are shown.
        /// </summary>
        public bool ShowCurvePointSymbols { get { return CurveSettings.CurveSettings.ShowCurvePointSymbols && !CurveSettings.CurveSettings.HideCurveLine; } }

        /// <summary>
        /// Sets the <see cref="ShowCurvePointSymbols"/> value.
        /// </summary>
        /// <param name="showCurvePointSymbols">Show curve point symbols.</param>
        /// <param name="redraw">Redraw plot</param>
        public void SetShowCurvePointSymbols(bool showCurvePointSymbols, bool redraw = true)
        {
            CurveSettings.CurveSettings.ShowCurvePointSymbols = showCurvePointSymbols;

            // The line is always shown again, so turning symbols off leaves the plain line.
            CurveSettings.CurveSettings.HideCurveLine = false;

            if (redraw)
                Redraw(false, false, true);
        }

        internal override void OnMouseMove(CustomMouseEventArgs e)
        {
            this.MouseIsDownLeft = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Left);
            this.MouseIsDownRight = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Right);
            if (PlotGeneratorUtils.IsInsidePlotGridRectangle(new PointF(e.X, e.Y), 
                this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset, 
                this.UIAdapter.Width, this.UIAdapter.Height))
            {
                // On a touch screen any move inside the grid pans. With a mouse, only the right
                // button pans.
                if (MouseIsDownRight || this.TouchScreenMode)
                    this.PanOnMouseMove(e);
                
            }
            else
            {

                // Outside the grid rectangle the drag start is only recorded, so a pan that enters
                // the grid begins from this point and does not jump.
                this.PointDragStart = new Point(e.X, e.Y);

            }

        }

        internal override void PanOnMouseMove(CustomMouseEventArgs e)
        {

            // Both branches add e.X - PointDragStart.X, so the offset moves with the pointer in
            // either direction.
            if (this.PointDragStart.X > e.X)
                this.UIAdapter.CurvePanOffsetLeft += -(this.PointDragStart.X - e.X);
            else
                this.UIAdapter.CurvePanOffsetLeft += (e.X - this.PointDragStart.X);

            // The pan offset is clamped to plus or minus (Width + LeftAxisOffset), so the curves
            // can never be dragged more than about one plot width off screen.
            if (this.UIAdapter.CurvePanOffsetLeft > this.UIAdapter.Width + this.UIAdapter.LeftAxisOffset)
                this.UIAdapter.CurvePanOffsetLeft = this.UIAdapter.Width + this.UIAdapter.LeftAxisOffset;

            else if (this.UIAdapter.CurvePanOffsetLeft < -(this.UIAdapter.Width + this.UIAdapter.LeftAxisOffset))
                this.UIAdapter.CurvePanOffsetLeft = -(this.UIAdapter.Width + this.UIAdapter.LeftAxisOffset);


            if (this.PointDragStart.Y > e.Y)
                this.UIAdapter.CurvePanOffsetTop += -(this.PointDragStart.Y - e.Y);
            else
                this.UIAdapter.CurvePanOffsetTop += (e.Y - this.PointDragStart.Y);

            if (this.UIAdapter.CurvePanOffsetTop > this.UIAdapter.Height + this.UIAdapter.TopAxisOffset)
                this.UIAdapter.CurvePanOffsetTop = this.UIAdapter.Height + this.UIAdapter.TopAxisOffset;

            else if (this.UIAdapter.CurvePanOffsetTop < -(this.UIAdapter.Height + this.UIAdapter.TopAxisOffset))
                this.UIAdapter.CurvePanOffsetTop = -(this.UIAdapter.Height + this.UIAdapter.TopAxisOffset);
            
            base.PanOnMouseMove(e);
        }

        internal override void RedrawOnPan()
        {
            // IsPanning is set only for the length of this Redraw, so Redraw can choose the pan
            // path. It is cleared again straight after.
            this.UIAdapter.IsPanning = true;

            this.Redraw(false, false, true);

            this.UIAdapter.IsPanning = false;
        }

        internal override void OnMouseDown(CustomMouseEventArgs e)
        {
            this.MouseIsDownLeft = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Left);
            this.MouseIsDownRight = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Right);

            base.OnMouseDown(e);
        }

        internal override void OnMouseUp(CustomMouseEventArgs e)
        {
            this.MouseIsDownLeft = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Left);
            this.MouseIsDownRight = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Right);

            if (PlotGeneratorUtils.IsInsidePlotGridRectangle(new System.Drawing.PointF(e.X, e.Y), 
                this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset,
                this.UIAdapter.Width, this.UIAdapter.Height))
            {
                // A right-button release with a mouse finishes a pan with a normal redraw. Every
                // other release inside the grid counts as a point click.
                if (MouseIsDownRight && !this.TouchScreenMode)
                {
                    Redraw();
                }
                else
                    this.OnPointClicked(new PointClickedEventArgs(e.X, e.Y));
            }
            else if (DrawSecondaryYAxis)
            {
                // When the secondary Y axis is drawn, a click on the right or left axis strip,
                // between the top and bottom offsets, selects that axis. The plot is redrawn only
                // if the selection changes.
                if (e.X > this.UIAdapter.Width - this.UIAdapter.RightAxisOffset &&
                    e.Y > this.UIAdapter.TopAxisOffset &&
                    e.Y < this.UIAdapter.Height - this.UIAdapter.BottomAxisOffset)
                {
                    if (YAxisSelected != YAxisRight)
                    {
                        YAxisSelected = YAxisRight;
                        Redraw(false, false, true);
                    }
                }
                else if (e.X < this.UIAdapter.LeftAxisOffset &&
                    e.Y > this.UIAdapter.TopAxisOffset &&
                    e.Y < this.UIAdapter.Height - this.UIAdapter.BottomAxisOffset)
                {
                    if (YAxisSelected != YAxisLeft)
                    {
                        YAxisSelected = YAxisLeft;
                        Redraw(false, false, true);
                    }
                }

            }
        }

        internal override void OnMouseWheel(CustomMouseEventArgs e)
        {
            this.MouseIsDownLeft = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Left);
            this.MouseIsDownRight = e.Button.Equals(CustomMouseEventArgs.MouseButtons.Right);
            if (PlotGeneratorUtils.IsInsidePlotGridRectangle(new System.Drawing.PointF(e.X, e.Y),
                this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset,
                this.UIAdapter.Width, this.UIAdapter.Height))
            {
                
                this.ZoomOnMouseWheel(e);
            }
        }

        internal override void ZoomOnMouseWheel(CustomMouseEventArgs e)
        {
            int scaleStep = 120;
            double stepMax = 0.9;
            double stepMin = 1.1 - stepMax;
            // A wheel delta of ±120 maps to a scale between 0.9 and 1.1, and a delta of 0 leaves
            // the axis unchanged. stepMin is 1.1 - 0.9 = 0.2, so DeltaY 120 gives 0.9 + 1*0.2 =
            // 1.1, and DeltaY -120 gives 0.9 + 0*0.2 = 0.9.
            double scaleX = e.DeltaX == 0 ? 1 : stepMax + ((double)(e.DeltaX + scaleStep) / (scaleStep * 2)) * stepMin;
            double scaleY = e.DeltaY == 0 ? 1 : stepMax + ((double)(e.DeltaY + scaleStep) / (scaleStep * 2)) * stepMin;
                
            this.UIAdapter.XAxisBottomScaleFactor = scaleX;
            this.UIAdapter.YAxisLeftScaleFactor = scaleY;

            // The zoom is anchored at the wheel position, and the base class applies the factors
            // set above.
            this.UIAdapter.ScaleLocation = new System.Drawing.PointF(e.X, e.Y);

            base.ZoomOnMouseWheel(e);
        }

        internal override void RedrawOnScale()
        {
            // IsScaling is set only for the length of this Redraw, in the same way as IsPanning
            // during a pan.
            this.UIAdapter.IsScaling = true;

            Redraw(false, false, true);

            this.UIAdapter.IsScaling = false;
        }

        /// <summary>
        /// Fires when a point has been clicked.
        /// </summary>
        public event EventPointClicked PointClicked;
        private void OnPointClicked(PointClickedEventArgs pointClickedEventArgs)
        {
            if (this.PointClicked != null)
                this.PointClicked(pointClickedEventArgs);
        }

        /// <summary>
        /// Fires when a plottable is being drawn to the screen
        /// </summary>
        public event EventDrawing Drawing;
        private void OnDrawing()
        {
            if (this.Drawing != null)
                this.Drawing();
        }

        /// <summary>
        /// Fires when the plot is being drawn to the screen while panning or zooming
        /// </summary>
        public event EventDrawingWhilePanningOrZooming DrawingWhilePanningOrZooming;
        private void OnDrawingWhilePanningOrZooming()
        {
            if (this.DrawingWhilePanningOrZooming != null)
                this.DrawingWhilePanningOrZooming();
        }

        /// <summary>
        /// Fires when the plot has been cleared
        /// </summary>
        public event EventPlotCleared PlotCleared;
        private void OnPlotCleared()
        {
            if (this.PlotCleared != null)
                this.PlotCleared();
        }


        /// <summary>
        /// Delegate method that is used for fired events such as plot cleared, drawing and drawing while panning or zooming.
        /// </summary>
        /// <remarks>
        /// This event happens in the UI thread.
        /// </remarks>
        public delegate void EventDrawing();

        /// <summary>
        /// Delegate method that is used for fired events such as plot cleared, drawing and drawing while panning or zooming.
        /// </summary>
        /// <remarks>
        /// This event happens in the UI thread.
        /// </remarks>
        public delegate void EventDrawingWhilePanningOrZooming();

        /// <summary>
        /// Delegate method that is used for fired events such as plot cleared, drawing and drawing while panning or zooming.
        /// </summary>
        /// <remarks>
        /// This event happens in the UI thread.
        /// </remarks>
        public delegate void EventPlotCleared();

        /// <summary>
        /// Delegate method that is used for fired events such as point clicked.
        /// </summary>
        /// <param name="e">The Arguments of the fired event.</param>
        /// <remarks>
        /// This event happens in the UI thread. Takes <see cref="PointClickedEventArgs"/> (x,y).
        /// </remarks>
        public delegate void EventPointClicked(PointClickedEventArgs e);

        /// <summary>
        /// Handles an Event that resulted in a EIS plot mode change.
        /// </summary>
        /// <remarks>
        /// Happens in the UI thread.
        /// </remarks>
        public delegate void EventPlotModeChanged();

        /// <summary>
        /// Delegate method that is used for fired events such as PeakRemoved.
        /// </summary>
        /// <param name="peak">The Argument of the fired event.</param>
        /// <remarks>
        /// This event happens in the UI thread. Takes a <see cref="PeakWithSettings"/>.
        /// </remarks>
        public delegate void EventPeakRemoved(PeakWithSettings peak);

        /// <summary>
        /// Delegate method that is used for fired events such as CurveRemoved,
        /// CurveVisibilityChanged and DrawingCurve
        /// </summary>
        /// <param name="curve">The Argument of the fired event.</param>
        /// <remarks>
        /// This event happens in the UI thread. Takes a <see cref="CurveWithSettings"/>.
        /// </remarks>
        public delegate void EventCurveChanged(CurveWithSettings curve);

        /// <summary>
        /// Delegate method that is used for fired events such as CurvesAdde.
        /// </summary>
        /// <param name="curve">The Argument of the fired event.</param>
        /// <remarks>
        /// This event happens in the UI thread. Takes a <see cref="List{T}"/> of <see cref="CurveWithSettings"/>.
        /// </remarks>
        public delegate void EventCurvesAdded(List<CurveWithSettings> curve);

        /// <summary>
        /// Delegate method that is used for fired events such as SelectedCurveChanged.
        /// </summary>
        /// <param name="curve">The Argument of the fired event.</param>
        /// <remarks>
        /// This event happens in the UI thread. Takes a <see cref="CurveWithSettings"/>.
        /// </remarks>
        public delegate void EventSelectedCurveChanged(CurveWithSettings curve);

        /// <summary>
        /// Delegate method that is used for fired events such as ShowCurvesOnSameAxes.
        /// </summary>
        /// <param name="curve">The Argument of the fired event.</param>
        /// <remarks>
        /// This event happens in the UI thread. Takes a <see cref="CurveWithSettings"/>.
        /// </remarks>
        public delegate void EventShowCurvesSameAxes(CurveWithSettings curve);

        /// <summary>
        /// Event Arguments for the <see cref="CurvesGenerator.PointClicked"/> event.
        /// </summary>
        public class PointClickedEventArgs : EventArgs
        {
            private float _x;
            private float _y;

            /// <summary>
            /// Creates a new instance of the <see cref="PointClickedEventArgs"/> class.
            /// </summary>
            /// <param name="x">The X for the point clicked.</param>
            /// <param name="y">The Y for the point clicked.</param>
            public PointClickedEventArgs(float x, float y)
            {
                this.X = x;
                this.Y = y;
            }

            /// <summary>
            /// Gets or sets a value that indicates the X of the clicked point.
            /// </summary>
            public float X
            {
                get { return this._x; }
                private set { this._x = value; }
            }

            /// <summary>
            /// Gets or sets a value that indicates the Y of the clicked point.
            /// </summary>
            public float Y
            {
                get { return this._y; }
                private set { this._y = value; }
            }
        }
    }
}
