/*
 * Copies the analysis settings of the method editor's form into a ScanMethod, checks those same
 * fields for text that does not parse as a number, and resets them to defaults when a new method
 * is loaded. The analyte and peak tables are held in AnalyteTableItems and PeakTableItems.
 * ResetAnalysisValues fills each table with four null rows, which the fill and validate passes
 * both skip. The Previous/Next touch handlers page through the analyte table with
 * AnalyteTableCurrentIndex. ValidateMethodAnalysis reports problems in on-screen text views and
 * through AppSession.MethodHasErrors, while FillMethodAnalysis quietly keeps the method's existing
 * value for any field that fails to parse and afterwards relabels detected peaks on the session's
 * curves.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Units;
using System;
using System.Globalization;

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Writes the form values into method, which is cast to ScanMethod at every use, so a
        /// Method of any other type throws InvalidCastException at the first cast that runs. A
        /// radio group with no checked button, or a text field whose parse fails, leaves the
        /// method's current value in place rather than clearing it. Parsing uses the invariant
        /// culture, so "0.5" is stored while "0,5" fails and is ignored.
        /// </summary>
        public void FillMethodAnalysis(Method method)
        {
            // If neither the Add nor the Cal button is checked, Determination keeps whatever value
            // the method already had.
            if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodAnalysisAdd).Checked)
            {
                ((ScanMethod)method).Determination = enumDetermination.StandardAddition;
            }
            else if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodAnalysisCal).Checked)
            {
                ((ScanMethod)method).Determination = enumDetermination.Calibration;
            }
            // Set concentration unit
            ((ScanMethod)method).ConcentrationUnit = new FixedUnit((string)(FindViewById<Spinner>(Resource.Id.spinnerConcUnit).SelectedItem), "Concentration", "c");

            if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodAnalysisConcentration).Checked)
            {
                ((ScanMethod)method).StandardsValues = enumStandardsValues.ConcentrationsAddedToSample;
            }
            else if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodAnalysisVolume).Checked)
            {
                ((ScanMethod)method).StandardsValues = enumStandardsValues.VolumesAddedToCell;
            }
            // i is a packed analyte index that only advances for rows that are non-null and named;
            // for a table of [A, null, B], A goes to slot 0 and B to slot 1.
            int i = 0;
            float value;
            foreach (AnalyteTableItem item in this.AnalyteTableItems)
            {
                // Null placeholder rows and rows with an empty name take no slot and write nothing
                // to the method.
                if (item == null || string.IsNullOrEmpty(item.Name))
                {
                    continue;
                }

                ((ScanMethod)method).SetAnalyteName(i, item.Name);
                // The solution number is parsed as an integer; when the parse fails, SolutionNr[i]
                // keeps its previous value.
                if (int.TryParse(item.SolutionNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out int numberi))
                {
                    ((ScanMethod)method).SolutionNr[i] = numberi;
                }
                if (float.TryParse(item.Concentration, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).StandardConcentration[i] = value;
                }
                // Step1 to Step4 fill columns 0 to 3 of VolumeConcentration for analyte slot i,
                // one column per step.
                if (float.TryParse(item.Step1, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).VolumeConcentration[i, 0] = value;
                }
                if (float.TryParse(item.Step2, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).VolumeConcentration[i, 1] = value;
                }
                if (float.TryParse(item.Step3, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).VolumeConcentration[i, 2] = value;
                }
                if (float.TryParse(item.Step4, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).VolumeConcentration[i, 3] = value;
                }
                i++; //index used for method analyte arrays
            }
            // Get sample volume
            if (float.TryParse(FindViewById<EditText>(Resource.Id.textViewMethodSampleVolume).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                ((ScanMethod)method).SampleVolume = value;
            }
            // Get cell volume
            if (float.TryParse(FindViewById<EditText>(Resource.Id.textViewMethodCellVolume).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                ((ScanMethod)method).CellVolume = value;
            }
            // The three report buttons map, in order, to PeakHeight, PeakArea and PeakSumSlopes;
            // with none of them checked, PeakValue is left unchanged.
            if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodReportSearchPeak).Checked)
            {
                ((ScanMethod)method).PeakValue = enumUsePeakValue.PeakHeight;
            }
            else if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodReportPointofInterest).Checked)
            {
                ((ScanMethod)method).PeakValue = enumUsePeakValue.PeakArea;
            }
            else if (FindViewById<RadioButton>(Resource.Id.radioButtonMethodReportSelectedPoint).Checked)
            {
                ((ScanMethod)method).PeakValue = enumUsePeakValue.PeakSumSlopes;
            }
            // Get peak auto detection E peak and window information
            // Analytes
            i = 0;
            // The peak table is packed the same way as the analyte table: null or unnamed rows are
            // skipped without advancing i, so EPeaks and the left and right bounds use the same
            // slot numbering.
            foreach (PeakTableItem item in this.PeakTableItems)
            {
                if (item == null || string.IsNullOrEmpty(item.Name))
                {
                    continue;
                }
                // An E peak that fails to parse leaves the slot's earlier EPeaks value in place,
                // while the autodetect flag below is written for every named row.
                if (float.TryParse(item.EPeak, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).SetEPeaks(i, value);
                }
                ((ScanMethod)method).SetAnalytePeakAutodetect(i, item.Auto);
                if (float.TryParse(item.ELeft, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).SetEPeakLeft(i, value);
                }
                if (float.TryParse(item.ERight, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    ((ScanMethod)method).SetEPeakRight(i, value);
                }
                i++;
            }
            // Get peak window
            if (float.TryParse(FindViewById<EditText>(Resource.Id.textViewMethodPeakWindow).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                ((ScanMethod)method).PeakWindow = value;
            }

            // Rename the analyte names that appear in the graphs after you save the method
            //just update all the plots and check each plot for peaks, rename found peak if it is within the peak window
            //3 = Square Wave Voltammetry, 4 = Differential Pulse Voltammetry, 5 = Cyclic Voltammetry, 6 = Linear Sweep Voltammetry, 7 = Stripping Voltammetry
            i = 0;
            // Same packing as the two loops above: unnamed rows are skipped without using an
            // index, so i follows the method's analyte arrays.
            foreach (var item in AnalyteTableItems)
            {
                // This uses the same skip rule as the first loop, so i here is the slot where
                // SetAnalyteName stored this name. EPeaks[i], however, was written by the
                // peak-table loop, so matching relies on both tables listing named analytes in the
                // same order.
                if (item == null || string.IsNullOrEmpty(item.Name))
                {
                    continue;
                }
                // Every session curve is scanned for every named analyte, so the work grows with
                // analytes × curves × peaks.
                foreach (var curve in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
                {
                    // Only curves of these five measurement types are relabelled; peaks on curves
                    // of any other MeasType keep their names.
                    if (curve.InputCurve.MeasType == MeasType.SquareWaveVoltammetry || curve.InputCurve.MeasType == MeasType.DifferentialPulseVoltammetry || curve.InputCurve.MeasType == MeasType.CyclicVoltammetry || curve.InputCurve.MeasType == MeasType.LinearSweepVoltammetry || curve.InputCurve.MeasType == MeasType.StrippingChronoPotentiometry)
                    {
                        if (curve.Peaks != null)
                        {
                            foreach (var peak in curve.InputCurve.Peaks)
                            {
                                if (peak != null)
                                {
                                    // A peak takes this analyte's name when its X lies strictly
                                    // inside EPeaks[i] ± PeakWindow, and PeakWindow is the value
                                    // stored just above, so that assignment has to come first. For
                                    // example, an E peak of −0.50 with a window of 0.1 accepts a
                                    // peak at −0.45 and rejects one at −0.35. When two analytes'
                                    // windows overlap, the later analyte in the table overwrites
                                    // the name given by the earlier one.
                                    if (((ScanMethod)method).AnalyteName[i] != "" && peak.PeakX > ((ScanMethod)method).EPeaks[i] - method.PeakWindow && peak.PeakX < ((ScanMethod)method).EPeaks[i] + method.PeakWindow)
                                    {
                                        peak.AnalyteName = item.Name;
                                        //this is not the only analyte in this plot but the analyzer...will handle it. Just need to make sure all the plots will redraw next time the user is looking at one
                                        AppSession.PlotActivity.RedrawOnResume = true;
                                    }
                                }
                            }
                        }
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Checks only that each field's text parses as a float; it neither reads nor changes the
        /// Method. Each section first hides and clears its message view, then appends one line per
        /// bad field and shows the view again. Any failure sets AppSession.MethodHasErrors to true,
        /// and this method never sets it back to false.
        /// </summary>
        public void ValidateMethodAnalysis()
        {
            //Note: at this stage the method has not yet been filled with the values from the fields.
            TextView textViewMethodAnalysisValidate = (TextView)FindViewById(Resource.Id.textViewMethodAnalysisValidate);
            //hide textview
            ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Gone;
            // Clearing the text here stops messages from an earlier run from piling up, and the
            // checks below rely on the text starting empty to decide when a line break is needed.
            textViewMethodAnalysisValidate.Text = "";

            int i = 0;
            float testfloat;
            // Unlike FillMethodAnalysis, this loop also validates rows with an empty name; only
            // null placeholder rows are skipped, so an unnamed row with non-numeric text still
            // raises an error.
            foreach (AnalyteTableItem item in this.AnalyteTableItems)
            {
                if (item == null)
                {
                    continue;
                }

                // Incrementing before the checks makes i 1-based over every non-null row, named or
                // not; the second such row is reported as "Analyte 2".
                i++; //human readable analyte index
                //The onlt thing that can be wrong with this method is if not all the numbers are valid numbers
                //Check to see if the text in the fields are actual valid numbers
                string floatstring = item.SolutionNumber;
                // Empty or null text fails float.TryParse, so a blank field is reported as not a
                // valid number.
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    // A separator goes in only when text is already present, so two failures read
                    // "first\r\nsecond" with no leading blank line.
                    if (!string.IsNullOrEmpty(textViewMethodAnalysisValidate.Text)) textViewMethodAnalysisValidate.Text += "\r\n";
                    textViewMethodAnalysisValidate.Text += "Analyte " + i.ToString() + " Solution number value is not a valid number.";
                    ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.Concentration;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodAnalysisValidate.Text)) textViewMethodAnalysisValidate.Text += "\r\n";
                    textViewMethodAnalysisValidate.Text += "Analyte " + i.ToString() + " Concentration value is not a valid number.";
                    ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.Step1;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodAnalysisValidate.Text)) textViewMethodAnalysisValidate.Text += "\r\n";
                    textViewMethodAnalysisValidate.Text += "Analyte " + i.ToString() + " Step1 value is not a valid number.";
                    ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.Step2;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodAnalysisValidate.Text)) textViewMethodAnalysisValidate.Text += "\r\n";
                    textViewMethodAnalysisValidate.Text += "Analyte " + i.ToString() + " Step2 value is not a valid number.";
                    ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.Step3;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodAnalysisValidate.Text)) textViewMethodAnalysisValidate.Text += "\r\n";
                    textViewMethodAnalysisValidate.Text += "Analyte " + i.ToString() + " Step3 value is not a valid number.";
                    ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.Step4;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodAnalysisValidate.Text)) textViewMethodAnalysisValidate.Text += "\r\n";
                    textViewMethodAnalysisValidate.Text += "Analyte " + i.ToString() + " Step4 value is not a valid number.";
                    ((LinearLayout)textViewMethodAnalysisValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
            }
            //sample volume
            string value = FindViewById<EditText>(Resource.Id.textViewMethodSampleVolume).Text;
            TextView textview = this.FindViewById<TextView>(Resource.Id.textViewMethodSampleVolumeLabel);
            // Each single-value field uses its own label view. On success the label's parent is
            // hidden and its text is left as it was. On failure the text is replaced, not appended
            // to, and the parent is shown.
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
            {
                ((LinearLayout)textview.Parent).Visibility = ViewStates.Gone;
            }
            else
            {
                textview.Text = "Sample volume value is not a valid number.";
                ((LinearLayout)textview.Parent).Visibility = ViewStates.Visible;
                AppSession.MethodHasErrors = true;
            }
            //cell volume
            value = FindViewById<EditText>(Resource.Id.textViewMethodCellVolume).Text;
            textview = this.FindViewById<TextView>(Resource.Id.textViewMethodCellVolumeLabel);
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
            {
                ((LinearLayout)textview.Parent).Visibility = ViewStates.Gone;
            }
            else
            {
                textview.Text = "Cell volume value is not a valid number.";
                ((LinearLayout)textview.Parent).Visibility = ViewStates.Visible;
                AppSession.MethodHasErrors = true;
            }

            //ok we are ready for some peaks
            //check them
            TextView textViewMethodPeakValidate = (TextView)FindViewById(Resource.Id.textViewMethodPeakValidate);
            ((LinearLayout)textViewMethodPeakValidate.Parent).Visibility = ViewStates.Gone;
            textViewMethodPeakValidate.Text = "";
            i = 0;
            // Peak rows follow the same rules as analyte rows: null rows are skipped, and i is a
            // 1-based count of the rest.
            foreach (PeakTableItem item in this.PeakTableItems)
            {
                if (item == null)
                {
                    continue;
                }

                i++;
                //The onlt thing that can be wrong with this method is if not all the numbers are valid numbers
                //Check to see if the text in the fields are actual valid numbers
                string floatstring = item.EPeak;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodPeakValidate.Text)) textViewMethodPeakValidate.Text += "\r\n";
                    // A non-blank row name is added in parentheses, as in "Analyte 2 (X)  E peak
                    // value is not a valid number."; the double space comes from both pieces
                    // carrying a space.
                    textViewMethodPeakValidate.Text += "Analyte " + i.ToString() + (!string.IsNullOrWhiteSpace(item.Name) ? " (" + item.Name + ") " : "") + " E peak value is not a valid number.";
                    ((LinearLayout)textViewMethodPeakValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.ELeft;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodPeakValidate.Text)) textViewMethodPeakValidate.Text += "\r\n";
                    textViewMethodPeakValidate.Text += "Analyte " + i.ToString() + (!string.IsNullOrWhiteSpace(item.Name) ? " (" + item.Name + ") " : "") + " E left value is not a valid number.";
                    ((LinearLayout)textViewMethodPeakValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
                floatstring = item.ERight;
                if (!float.TryParse(floatstring, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
                {
                    if (!string.IsNullOrEmpty(textViewMethodPeakValidate.Text)) textViewMethodPeakValidate.Text += "\r\n";
                    textViewMethodPeakValidate.Text += "Analyte " + i.ToString() + (!string.IsNullOrWhiteSpace(item.Name) ? " (" + item.Name + ") " : "") + " E right value is not a valid number.";
                    ((LinearLayout)textViewMethodPeakValidate.Parent).Visibility = ViewStates.Visible;
                    AppSession.MethodHasErrors = true;
                }
            }
            //peak window
            value = FindViewById<EditText>(Resource.Id.textViewMethodPeakWindow).Text;
            textview = this.FindViewById<TextView>(Resource.Id.textViewMethodPeakWindowLabel);
            // The peak window is checked like the two volumes, with its own label view shown only
            // on failure.
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out testfloat))
            {
                ((LinearLayout)textview.Parent).Visibility = ViewStates.Gone;
            }
            else
            {
                textview.Text = "Auto peak search window around e peak value is not a valid number.";
                ((LinearLayout)textview.Parent).Visibility = ViewStates.Visible;
                AppSession.MethodHasErrors = true;
            }
        }
        /// <summary>
        /// Revalidates the whole method when the concentration unit changes. It does nothing while
        /// IgnoreConcentrationUnitSelected is set or while MethodLoading is set.
        /// </summary>
        private void SpinnerConcentrationUnitOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs itemSelectedEventArgs)
        {
            if (!this.IgnoreConcentrationUnitSelected)
            {
                if (!this.MethodLoading)
                {
                    this.ValidateMethod();
                }
            }
        }
        /// <summary>
        /// Restores the analysis section to its defaults: calibration, the first concentration
        /// unit, concentration mode, four empty rows in each table, sample and cell volume 10.0,
        /// the search-peak report option and a peak window of 0.1. FillTableAnalytes and
        /// FillTablePeaks run after their lists are rebuilt, so they draw the new empty tables.
        /// </summary>
        public void ResetAnalysisValues() //To reset the TextViews when a new measurement method is loaded
        {
            //Determination
            FindViewById<RadioButton>(Resource.Id.radioButtonMethodAnalysisCal).Checked = true;

            //Concentration unit
            this.IgnoreConcentrationUnitSelected = true;
            ((Spinner)FindViewById(Resource.Id.spinnerConcUnit)).SetSelection(0);
            // The flag brackets the SetSelection(0) call, so
            // SpinnerConcentrationUnitOnItemSelected skips validation while the flag is set.
            this.IgnoreConcentrationUnitSelected = false;

            //Concentration or Volume
            FindViewById<RadioButton>(Resource.Id.radioButtonMethodAnalysisConcentration).Checked = true;

            //Main table
            this.AnalyteTableCurrentIndex = 0; //start index
            // Paging restarts on the first page: Previous is made Invisible, which keeps its
            // layout space, and Next is shown.
            FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTableAnalytesPrevious).Visibility = ViewStates.Invisible;
            FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTableAnalytesNext).Visibility = ViewStates.Visible;

            //clear table
            this.AnalyteTableItems.Clear();
            //set default table
            this.AnalyteTableItems.Add(null);
            // These four null rows form the default table; fill and validate both skip null rows,
            // so a fresh table writes nothing to the method and reports no errors.
            this.AnalyteTableItems.Add(null);
            this.AnalyteTableItems.Add(null);
            this.AnalyteTableItems.Add(null);
            //show main table
            FillTableAnalytes();

            //sample volume
            FindViewById<EditText>(Resource.Id.textViewMethodSampleVolume).Text = "10.0";

            //cell volume
            FindViewById<EditText>(Resource.Id.textViewMethodCellVolume).Text = "10.0";

            //Which peak to use for the results -- First one is the default
            FindViewById<RadioButton>(FindViewById<RadioButton>(Resource.Id.radioButtonMethodReportSearchPeak).Id).Checked = true;

            //Main peak table
            this.PeakTableCurrentIndex = 0; //start index
            // The peak table's paging controls are reset to the first page in the same way as the
            // analyte table's.
            FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTablePeaksPrevious).Visibility = ViewStates.Invisible;
            FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTablePeaksNext).Visibility = ViewStates.Visible;
            //clear the table
            this.PeakTableItems.Clear();
            //set default table
            this.PeakTableItems.Add(null);
            this.PeakTableItems.Add(null);
            this.PeakTableItems.Add(null);
            this.PeakTableItems.Add(null);
            //show main table
            FillTablePeaks();

            //AUTO PEAK
            FindViewById<EditText>(Resource.Id.textViewMethodPeakWindow).Text = "0.1";
        }
        /// <summary>
        /// Handles the analyte table's Previous button. Touch down and touch up each swap the
        /// background drawable. On touch up it moves back one page unless already on page 0,
        /// redraws the table, shows Next again and hides Previous on reaching page 0; for example,
        /// going from index 1 to 0 hides Previous.
        /// </summary>
        void TableAnalytesPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.globalbuttonback);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.globalbuttonbackonpress);
                if (this.AnalyteTableCurrentIndex > 0)
                {
                    this.AnalyteTableCurrentIndex--;
                    this.FillTableAnalytes();
                    FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTableAnalytesNext).Visibility = ViewStates.Visible;
                    if (this.AnalyteTableCurrentIndex == 0)
                    {
                        FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTableAnalytesPrevious).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of the Previous handler that pages forward up to AnalyteTableCurrentIndexMax
        /// inclusive. With a maximum of 2 and index 1, a tap moves to 2 and hides Next.
        /// </summary>
        void TableAnalytesNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.globalbuttonback);
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.globalbuttonbackonpress);
                // Because the test is index + 1 ≤ max, a tap on the last page does nothing: at
                // index 2 with a maximum of 2, 3 ≤ 2 is false.
                if (this.AnalyteTableCurrentIndex + 1 <= this.AnalyteTableCurrentIndexMax)
                {
                    AnalyteTableCurrentIndex++;
                    this.FillTableAnalytes();
                    FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTableAnalytesPrevious).Visibility = ViewStates.Visible;
                    if (this.AnalyteTableCurrentIndex == this.AnalyteTableCurrentIndexMax)
                    {
                        FindViewById<LinearLayout>(Resource.Id.linearLayoutMethodTableAnalytesNext).Visibility = ViewStates.Invisible;
                    }
                }
            }
        }
    }
}
