/*
 * Moves the analysis settings of the method being edited (AppSession.MethodForEditor, cast to
 * ScanMethod) between that object and the editor's analyte and peak tables.
 * SetDefaultmethodAnalysis and LoadMethodAnalysis read the method: they set the radio buttons, the
 * unit spinner and the volume fields, fill the two four-slot item arrays, and only then call
 * FillTableAnalytes and FillTablePeaks. AnalysisInputFieldOnTextChanged runs the other way: it
 * reads the input views row by row, creates, updates or clears the matching AnalyteTableItem and
 * PeakTableItem, and writes derived values back into the views. It then validates and, in
 * analytical mode, searches the session's curves again. Slot k of AnalyteTableItems and slot k of
 * PeakTableItems always describe the same analyte, and the flags
 * IgnoreAnalysisInputFieldOnTextChanged and IgnoreConcentrationUnitSelected are raised around the
 * editor's own writes to its views.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Units;

namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Fills the analysis page from MethodForEditor. Unlike LoadMethodAnalysis, it copies a
        /// slot only when that slot's analyte name is not null, so a slot with a null name keeps
        /// whatever item it already held. A null ConcentrationUnit is left unset, and the spinner
        /// then stays at index 0.
        /// </summary>
        public void SetDefaultmethodAnalysis()
        {
            // Set Radio buttons
            if (((ScanMethod)AppSession.MethodForEditor).Determination == enumDetermination.StandardAddition)
            {
                FindViewById<RadioButton>(Resource.Id.AnodicStripping).Checked = false;
                FindViewById<RadioButton>(Resource.Id.CathodicStripping).Checked = true;
            }
            else if (((ScanMethod)AppSession.MethodForEditor).Determination == enumDetermination.Calibration)
            {
                FindViewById<RadioButton>(Resource.Id.CathodicStripping).Checked = false;
                FindViewById<RadioButton>(Resource.Id.AnodicStripping).Checked = true;
            }

            // Volume mode labels the four step columns in µl, and concentration mode blanks those
            // labels. Any other value changes neither the buttons nor the labels.
            if (((ScanMethod)AppSession.MethodForEditor).StandardsValues == enumStandardsValues.VolumesAddedToCell)
                {
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Concentration).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Volume).Checked = true;

                // Only the four unit labels change here; values already in the rows are not
                // converted.
                FindViewById<TextView>(Resource.Id.txt_analyte1_unit).Text = "µl";
                FindViewById<TextView>(Resource.Id.txt_analyte2_unit).Text = "µl";
                FindViewById<TextView>(Resource.Id.txt_analyte3_unit).Text = "µl";
                FindViewById<TextView>(Resource.Id.txt_analyte4_unit).Text = "µl";
            }
            else if (((ScanMethod)AppSession.MethodForEditor).StandardsValues == enumStandardsValues.ConcentrationsAddedToSample)
                {
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Volume).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Concentration).Checked = true;

                FindViewById<TextView>(Resource.Id.txt_analyte1_unit).Text = "";
                FindViewById<TextView>(Resource.Id.txt_analyte2_unit).Text = "";
                FindViewById<TextView>(Resource.Id.txt_analyte3_unit).Text = "";
                FindViewById<TextView>(Resource.Id.txt_analyte4_unit).Text = "";
            }

            // this is the first current index in the analyte table
            AnalyteTableCurrentIndex = 0;
            // show analytes 1 - 4
            FindViewById<LinearLayout>(Resource.Id.headerAnalytes).Visibility = ViewStates.Visible;
            // Paging starts at row 0, so the full header is shown and the preview header is
            // hidden. AnalysisInputFieldOnTextChanged adds this index to every row position it
            // handles.
            FindViewById<LinearLayout>(Resource.Id.headerAnalytesPreview).Visibility = ViewStates.Invisible;

            // Set Analyte table items
            for (int i = 0; i < 4; i++)
            {

                // An empty but non-null name still creates an item here, while LoadMethodAnalysis
                // treats an empty name as no analyte.
                if (((ScanMethod)AppSession.MethodForEditor).AnalyteName[i] != null)
                {
                    // Row i takes its name, solution number and standard concentration, plus the
                    // four values in row i of VolumeConcentration.
                    AnalyteTableItems[i] = new AnalyteTableItem(((ScanMethod)AppSession.MethodForEditor).AnalyteName[i],
                        ((ScanMethod)AppSession.MethodForEditor).SolutionNr[i],
                        ((ScanMethod)AppSession.MethodForEditor).StandardConcentration[i],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i,0],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 1],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 2],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 3]);
                }
            }
            // Both tables are filled later, once the analyte and peak items exist.

            // Set Concentration unit spinner
            Spinner spinnerUnit = (Spinner)FindViewById(Resource.Id.spinner_ConUnit);
            // The saved unit is matched by its ToString text against the ConcentrationUnits string
            // array. The last equal entry wins; if nothing matches or the unit is null, the index
            // stays 0, the first entry.
            string[] ConUnitsArray = Resources.GetStringArray(Resource.Array.ConcentrationUnits);
            int iConUnitIndex = 0;
            if (((ScanMethod)AppSession.MethodForEditor).ConcentrationUnit != null)
            {
                for (int i = 0; i < ConUnitsArray.Length; i++)
                {
                    if (ConUnitsArray[i] == ((ScanMethod)AppSession.MethodForEditor).ConcentrationUnit.ToString())
                    {
                        iConUnitIndex = i;
                    }
                }
            }

            // ignore this spinner for now, since we are going to change it by ourselfs 
            IgnoreConcentrationUnitSelected = true;
            // The guard flag is true only across this one SetSelection call and is cleared
            // straight after it.
            spinnerUnit.SetSelection(iConUnitIndex);
            IgnoreConcentrationUnitSelected = false;

            // Set sample volume
            FindViewById<EditText>(Resource.Id.sampleVol).Text = ((ScanMethod)AppSession.MethodForEditor).SampleVolume.ToString();

            // Set sample volume
            FindViewById<EditText>(Resource.Id.cellvol).Text = ((ScanMethod)AppSession.MethodForEditor).CellVolume.ToString();

            // Set Radio buttons
            if (((ScanMethod)AppSession.MethodForEditor).PeakValue == enumUsePeakValue.PeakHeight)
            {
                // PeakHeight, PeakArea and PeakSumSlopes each check one of the three buttons and
                // uncheck the other two; PeakSumSlopes maps to rbs_Peak_Height_and_Area. Any other
                // value leaves all three buttons untouched.
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height_and_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height).Checked = true;
            }
            else if (((ScanMethod)AppSession.MethodForEditor).PeakValue == enumUsePeakValue.PeakArea)
            {
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height_and_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Area).Checked = true;
            }
            else if (((ScanMethod)AppSession.MethodForEditor).PeakValue == enumUsePeakValue.PeakSumSlopes)
            {
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height_and_Area).Checked = true;
            }

            // this is the first current index in the analyte table
            PeakTableCurrentIndex = 0;
            // show peaks 1 - 4
            FindViewById<LinearLayout>(Resource.Id.headerPeaks).Visibility = ViewStates.Visible;
            // The peak table also starts at row 0, the same offset the analyte table uses, so row
            // k of both tables shows slot k.
            FindViewById<LinearLayout>(Resource.Id.headerPeaksPreview).Visibility = ViewStates.Invisible;

            //Set peak table items
            for (int i = 0; i < 4; i++)
            {

                // Peak items use the same name test as analyte items, which keeps slot k of both
                // arrays paired.
                if (((ScanMethod)AppSession.MethodForEditor).AnalyteName[i] != null)
                {
                    PeakTableItems[i] = new PeakTableItem(((ScanMethod)AppSession.MethodForEditor).AnalyteName[i],
                        ((ScanMethod)AppSession.MethodForEditor).EPeaks[i],
                        ((ScanMethod)AppSession.MethodForEditor).AnalytePeakAutodetect[i],
                        ((ScanMethod)AppSession.MethodForEditor).EPeakLeft[i],
                        ((ScanMethod)AppSession.MethodForEditor).EPeakRight[i]);
                }
            }
            FillTableAnalytes();
            FillTablePeaks();

            FindViewById<EditText>(Resource.Id.PeakWindow).Text = ((ScanMethod)AppSession.MethodForEditor).PeakWindow.ToString();
        }

        /// <summary>
        /// Handler shared by the analysis input views; sender is the view that changed. It walks
        /// the analyte and peak rows together and syncs each row's items with its views, then
        /// validates and refreshes peaks. The handler writes to input views itself, and those
        /// writes can raise this handler again. The flag makes such nested calls return at once.
        /// </summary>
        public void AnalysisInputFieldOnTextChanged(object sender, EventArgs textChangedEventArgs)
        {

            // ignore, when the event is fired by ourselfs from within 
            if (IgnoreAnalysisInputFieldOnTextChanged)
                return;

            // The flag is raised before any view is written and lowered only after the row loop,
            // so the whole sync runs as one pass.
            IgnoreAnalysisInputFieldOnTextChanged = true;

            //-------------- Analytes Table -------------//
            int AnalyteStep = 8; // 8 = (id, edit_name, edit_sn, edit_conc, edit_step1, edit_step2, edit_step3, edit_step4), 
                                 // if the table layout is changed this number should be changed accordingly!
            int PeakStep = 6; // 6 = (id, name, edit_epeak, ch_auto, edit_eleft, edit_eright),                                  

            // i moves through AnalyteTableInputs in blocks of 8 and ij moves through
            // PeaksTableInputs in blocks of 6, so block k covers analyte inputs 8k to 8k+7 and
            // peak inputs 6k to 6k+5. Offset +1 is the name in both. Analyte offsets +2 to +7 are
            // solution number, concentration and steps 1 to 4. Peak offsets +2 to +5 are EPeak,
            // the auto checkbox, and the left and right bounds.
            for (int i = 0, ij = 0; i < AnalyteTableInputs.Count; i = i + AnalyteStep, ij = ij + PeakStep)
            {
                // array_index = analyte_table_current_index + (i/8)
                // standard = (array_index, name, solution number, concentration, step 1 volume, step 2 volume, step 3 volume, step 4 volume)
                // note: 4 (max) is the total amount of elements in the arrays (PeakTableItems, AnalyteTableItems) (if the array capacity is extended this should be changed too)
                int iArrayIndex = Convert.ToInt32(Math.Floor((double)(i + 1) / 8));
                // A row is handled only when its slot (current index plus k) is below 4, the
                // capacity of both item arrays, and the input at that position is Visible. The &&
                // tests the bound first, so no lookup happens for a slot past 3.
                bool AnalyteVisible = ((AnalyteTableCurrentIndex + iArrayIndex) < 4 && AnalyteTableInputs[AnalyteTableCurrentIndex + iArrayIndex].Visibility == ViewStates.Visible);
                bool PeakVisivle = ((PeakTableCurrentIndex + iArrayIndex) < 4 && PeaksTableInputs[PeakTableCurrentIndex + iArrayIndex].Visibility == ViewStates.Visible);

                // Set when this pass creates the slot's items. While it is true, the other fields
                // keep the new defaults instead of reading views that are still empty.
                bool NewItemAdded = false;

                if (AnalyteVisible)
                {
                    // Analyte table
                    // add item (adding new empty rows if text fields in the row are not empty --//
                    if (!string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 1]).Text))//name
                    {
                        // A non-empty name in an empty slot adds an analyte. Its solution number
                        // is the slot plus one (slot 2 gets 3), and its concentration and four
                        // steps are 10. A paired peak item is added with EPeak -0.05, auto on, and
                        // bounds -0.1 and 0.1.
                        if (AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex] == null)
                        {
                            NewItemAdded = true;
                            AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex] = new AnalyteTableItem(
                                  "Analyte " + AnalyteTableCurrentIndex.ToString() + iArrayIndex.ToString() + 1,
                                  (AnalyteTableCurrentIndex + iArrayIndex) + 1,
                                  10,
                                  10,
                                  10,
                                  10,
                                  10
                                  );
                            // add new empty peak item as well
                            PeakTableItems[AnalyteTableCurrentIndex + iArrayIndex] = new PeakTableItem("Analyte " + AnalyteTableCurrentIndex.ToString() + iArrayIndex.ToString() + 1,
                                  -0.05f,
                                  true,
                                  -0.1f,
                                  0.1f);

                            // update the boolean to indicate whether we have a new peak or not
                            PeakVisivle = ((PeakTableCurrentIndex + iArrayIndex) < 4 && PeaksTableInputs[PeakTableCurrentIndex + iArrayIndex].Visibility == ViewStates.Visible);

                        }
                        // The typed text replaces the generated name, and the peak item copies it
                        // just below.
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Name = ((TextView)AnalyteTableInputs[i + 1]).Text;

                        // A field is copied only into an existing item, and only when it is
                        // non-empty. Clearing one of these fields keeps the previous value in the
                        // item instead of blanking it. Values stay as text; nothing is parsed
                        // here.
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].SolutionNumber = !NewItemAdded && !string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 2]).Text) ? ((TextView)AnalyteTableInputs[i + 2]).Text : AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].SolutionNumber;//solution number
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Concentration = !NewItemAdded && !string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 3]).Text) ? ((TextView)AnalyteTableInputs[i + 3]).Text : AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Concentration;//concentration
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step1 = !NewItemAdded && !string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 4]).Text) ? ((TextView)AnalyteTableInputs[i + 4]).Text : AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step1;//step_1
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step2 = !NewItemAdded && !string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 5]).Text) ? ((TextView)AnalyteTableInputs[i + 5]).Text : AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step2;//step_2
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step3 = !NewItemAdded && !string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 6]).Text) ? ((TextView)AnalyteTableInputs[i + 6]).Text : AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step3;//step_3
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step4 = !NewItemAdded && !string.IsNullOrEmpty(((TextView)AnalyteTableInputs[i + 7]).Text) ? ((TextView)AnalyteTableInputs[i + 7]).Text : AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step4;//step_4

                        // edit corresponding peak item
                        PeakTableItems[AnalyteTableCurrentIndex + iArrayIndex].Name = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Name;

                        // enable fields if just added
                        if (NewItemAdded)
                        {
                            // update UI
                            if (sender != AnalyteTableInputs[i + 1])
                            ((TextView)AnalyteTableInputs[i + 1]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Name;
                            // For a new item, the name field was rewritten only when another view
                            // raised the event, so text being typed stays as it is. From here
                            // every field of the new row shows its default and is enabled.
                            AnalyteTableInputs[i + 1].Enabled = true;

                            ((TextView)AnalyteTableInputs[i + 2]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].SolutionNumber;
                            AnalyteTableInputs[i + 2].Enabled = true;

                            ((TextView)AnalyteTableInputs[i + 3]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Concentration;
                            AnalyteTableInputs[i + 3].Enabled = true;

                            ((TextView)AnalyteTableInputs[i + 4]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step1;
                            AnalyteTableInputs[i + 4].Enabled = true;

                            ((TextView)AnalyteTableInputs[i + 5]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step2;
                            AnalyteTableInputs[i + 5].Enabled = true;

                            ((TextView)AnalyteTableInputs[i + 6]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step3;
                            AnalyteTableInputs[i + 6].Enabled = true;

                            ((TextView)AnalyteTableInputs[i + 7]).Text = AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex].Step4;
                            AnalyteTableInputs[i + 7].Enabled = true;
                        }
                    }
                    else if (sender == AnalyteTableInputs[i + 1])
                    {
                        // remove item by setting all fields of this item in both analytes and peaks table to empty
                        AnalyteTableItems[AnalyteTableCurrentIndex + iArrayIndex] = null;
                        ((TextView)AnalyteTableInputs[i + 1]).Text = "";

                        ((TextView)AnalyteTableInputs[i + 2]).Text = "";
                        // Clearing a row's name removes only the analyte item here and disables
                        // fields 2 to 7. The name field stays enabled, so typing a name again
                        // re-adds the row. The paired peak item is then cleared by the peak branch
                        // below, because its analyte slot is now null. A blank name seen while
                        // another field raised the event changes nothing.
                        AnalyteTableInputs[i + 2].Enabled = false;

                        ((TextView)AnalyteTableInputs[i + 3]).Text = "";
                        AnalyteTableInputs[i + 3].Enabled = false;

                        ((TextView)AnalyteTableInputs[i + 4]).Text = "";
                        AnalyteTableInputs[i + 4].Enabled = false;

                        ((TextView)AnalyteTableInputs[i + 5]).Text = "";
                        AnalyteTableInputs[i + 5].Enabled = false;

                        ((TextView)AnalyteTableInputs[i + 6]).Text = "";
                        AnalyteTableInputs[i + 6].Enabled = false;

                        ((TextView)AnalyteTableInputs[i + 7]).Text = "";
                        AnalyteTableInputs[i + 7].Enabled = false;
                    }
                }

                // Peak rows are synced only when both items of the slot exist. A slot that is
                // missing either item falls through to the clearing branch below.
                if (PeakVisivle && PeakTableItems[PeakTableCurrentIndex + iArrayIndex] != null && AnalyteTableItems[PeakTableCurrentIndex + iArrayIndex] != null)
                {
                    //-------------- Peaks Table -------------//
                    // update even when unchanged
                    PeakTableItems[PeakTableCurrentIndex + iArrayIndex].Name = AnalyteTableItems[PeakTableCurrentIndex + iArrayIndex].Name;

                    // EPeak follows the same keep-on-empty rule as the analyte fields. Auto is
                    // read from the checkbox for an existing item, and a new item keeps the true
                    // it was created with.
                    PeakTableItems[PeakTableCurrentIndex + iArrayIndex].EPeak = !NewItemAdded && !string.IsNullOrEmpty(((TextView)PeaksTableInputs[ij + 2]).Text) ? ((TextView)PeaksTableInputs[ij + 2]).Text : PeakTableItems[PeakTableCurrentIndex + iArrayIndex].EPeak;
                    PeakTableItems[PeakTableCurrentIndex + iArrayIndex].Auto = !NewItemAdded ? ((CheckBox)PeaksTableInputs[ij + 3]).Checked : PeakTableItems[PeakTableCurrentIndex + iArrayIndex].Auto;

                    ((TextView)PeaksTableInputs[ij + 1]).Text = PeakTableItems[PeakTableCurrentIndex + iArrayIndex].Name;
                    ((TextView)PeaksTableInputs[ij + 2]).Text = PeakTableItems[PeakTableCurrentIndex + iArrayIndex].EPeak;
                    // Name, EPeak and the checkbox are written back and enabled on every pass, so
                    // a row added by typing a name shows its peak defaults at once.
                    PeaksTableInputs[ij + 2].Enabled = true;

                    ((CheckBox)PeaksTableInputs[ij + 3]).Checked = PeakTableItems[PeakTableCurrentIndex + iArrayIndex].Auto;
                    PeaksTableInputs[ij + 3].Enabled = true;

                    // With auto detection on, the bounds are stored as -9999 and 9999, and their
                    // fields are blanked and disabled. When auto is turned off later, the fields
                    // are empty, so the bounds fall back to -0.1 and 0.1 and are written into
                    // them.
                    if (PeakTableItems[PeakTableCurrentIndex + iArrayIndex].Auto)
                    {
                        // no need to validate the Epeak edittext, set the left and right Epeak to extreme values
                        PeakTableItems[PeakTableCurrentIndex + iArrayIndex].ELeft = "-9999";
                        PeakTableItems[PeakTableCurrentIndex + iArrayIndex].ERight = "9999";

                        // clear fields if auto is checked 
                        ((TextView)PeaksTableInputs[ij + 4]).Text = "";
                        PeaksTableInputs[ij + 4].Enabled = false;

                        ((TextView)PeaksTableInputs[ij + 5]).Text = "";
                        PeaksTableInputs[ij + 5].Enabled = false;
                    }
                    else
                    {
                        // Each bound is read from its field. An empty field, or a new item, gets
                        // -0.1 or 0.1. A field is rewritten only when it did not raise the event.
                        PeakTableItems[PeakTableCurrentIndex + iArrayIndex].ELeft = !NewItemAdded && !string.IsNullOrEmpty(((TextView)PeaksTableInputs[ij + 4]).Text) ? ((TextView)PeaksTableInputs[ij + 4]).Text : "-0.1";
                        // If a bound field raised the event, it keeps its text even when it has
                        // just been emptied, while the item already holds the default. Example:
                        // after emptying the left bound, the item has -0.1 but the field stays
                        // blank until another view raises the event.
                        if (sender != PeaksTableInputs[ij + 4])
                        {
                            ((TextView)PeaksTableInputs[ij + 4]).Text = PeakTableItems[PeakTableCurrentIndex + iArrayIndex].ELeft;
                        }
                        PeaksTableInputs[ij + 4].Enabled = true;

                        // Same rule as the left bound, with 0.1 as the fallback.
                        PeakTableItems[PeakTableCurrentIndex + iArrayIndex].ERight = !NewItemAdded && !string.IsNullOrEmpty(((TextView)PeaksTableInputs[ij + 5]).Text) ? ((TextView)PeaksTableInputs[ij + 5]).Text : "0.1";
                        if (sender != PeaksTableInputs[ij + 5])
                        {
                            ((TextView)PeaksTableInputs[ij + 5]).Text = PeakTableItems[PeakTableCurrentIndex + iArrayIndex].ERight;
                        }
                        PeaksTableInputs[ij + 5].Enabled = true;
                    }

                }
                else if (PeakVisivle && !NewItemAdded)
                {
                    // remove corresponding item by setting all fields to empty 
                    PeakTableItems[PeakTableCurrentIndex + iArrayIndex] = null;
                    ((TextView)PeaksTableInputs[ij + 1]).Text = "";

                    ((TextView)PeaksTableInputs[ij + 2]).Text = "";
                    // Reached when a visible peak row's slot is missing either item, for example
                    // right after its analyte name was cleared. The peak item is dropped and its
                    // row blanked; the checkbox is left checked but disabled.
                    PeaksTableInputs[ij + 2].Enabled = false;

                    ((CheckBox)PeaksTableInputs[ij + 3]).Checked = true; ;
                    PeaksTableInputs[ij + 3].Enabled = false;

                    ((TextView)PeaksTableInputs[ij + 4]).Text = "";
                    PeaksTableInputs[ij + 4].Enabled = false;

                    ((TextView)PeaksTableInputs[ij + 5]).Text = "";
                    PeaksTableInputs[ij + 5].Enabled = false;
                }
            }

            // The guard is lowered before validation and the peak refresh, so it covers only the
            // row loop.
            IgnoreAnalysisInputFieldOnTextChanged = false;

            // we do this to validate the text in the textfield directly
            if (!MethodLoading)
                ValidateMethod();

            // update the session manager curves as well.
            if (AppSession.AppMode == enumAppMode.Analytical)
            {
                // In analytical mode, each measurement in SessionManager runs its peak search
                // again for all analytes and curves after every handled edit.
                foreach (Measurement measurement in AppSession.SessionManager)
                    measurement.FindPeaksAllAnalytesAllCurves(false);

                // For each curve setting in CurvesGeneratorSessionManager, a Peak that already
                // appeared earlier in its Peaks list is replaced by null in place, keeping length
                // and order. For example, [A, B, A, C] becomes [A, B, null, C].
                for (int i = 0; i < AppSession.CurvesGeneratorSessionManager.CurvesAndSettings.Count; i++)
                {
                    List<Peak> NewPeaks = new List<Peak>();
                    foreach (Peak Peak in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].Peaks)
                    {
                        // Contains uses Peak's Equals to spot a repeat. A repeated null also stays
                        // null.
                        if (!NewPeaks.Contains(Peak))
                        {
                            NewPeaks.Add(Peak);
                        }
                        else
                        {
                            NewPeaks.Add(null);
                        }
                    }

                    // Looping over the separate NewPeaks list lets Peaks be written by index
                    // without changing a collection that is being enumerated.
                    int j = 0;
                    foreach (Peak Peak in NewPeaks)
                    {
                        AppSession.CurvesGeneratorSessionManager.CurvesAndSettings[i].Peaks[j] = Peak;
                        j++;
                    }
                }

            }
        }


        /// <summary>
        /// Fills the page like SetDefaultmethodAnalysis, but resets all four slots. A slot whose
        /// analyte name is null or empty becomes null in both arrays, so items left from earlier
        /// content do not survive. A method with no ConcentrationUnit is also given an mg/l
        /// FixedUnit.
        /// </summary>
        public void LoadMethodAnalysis()
        {
            // Set Radio buttons
            if (((ScanMethod)AppSession.MethodForEditor).Determination == enumDetermination.StandardAddition)
            {
                FindViewById<RadioButton>(Resource.Id.AnodicStripping).Checked = false;
                FindViewById<RadioButton>(Resource.Id.CathodicStripping).Checked = true;
            }
            else if (((ScanMethod)AppSession.MethodForEditor).Determination == enumDetermination.Calibration)
            {
                FindViewById<RadioButton>(Resource.Id.CathodicStripping).Checked = false;
                FindViewById<RadioButton>(Resource.Id.AnodicStripping).Checked = true;
            }

            if (((ScanMethod)AppSession.MethodForEditor).StandardsValues == enumStandardsValues.VolumesAddedToCell)
            {
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Concentration).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Volume).Checked = true;

                FindViewById<TextView>(Resource.Id.txt_analyte1_unit).Text = "µl";
                FindViewById<TextView>(Resource.Id.txt_analyte2_unit).Text = "µl";
                FindViewById<TextView>(Resource.Id.txt_analyte3_unit).Text = "µl";
                FindViewById<TextView>(Resource.Id.txt_analyte4_unit).Text = "µl";
            }
            else if (((ScanMethod)AppSession.MethodForEditor).StandardsValues == enumStandardsValues.ConcentrationsAddedToSample)
            {
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Volume).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Analyte_Concentration).Checked = true;

                FindViewById<TextView>(Resource.Id.txt_analyte1_unit).Text = "";
                FindViewById<TextView>(Resource.Id.txt_analyte2_unit).Text = "";
                FindViewById<TextView>(Resource.Id.txt_analyte3_unit).Text = "";
                FindViewById<TextView>(Resource.Id.txt_analyte4_unit).Text = "";
            }

            // this is the first current index in the analyte table
            AnalyteTableCurrentIndex = 0;
            // show analytes 1 - 4
            FindViewById<LinearLayout>(Resource.Id.headerAnalytes).Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.headerAnalytesPreview).Visibility = ViewStates.Invisible;

            // Set Analyte table items
            for (int i = 0; i < 4; i++)
            {
                // Each slot starts at null and is assigned without a condition, which clears any
                // stale row.
                AnalyteTableItem AnalyteTableItem = null;
                if (!string.IsNullOrEmpty(((ScanMethod)AppSession.MethodForEditor).AnalyteName[i]))
                {
                    AnalyteTableItem = new AnalyteTableItem(((ScanMethod)AppSession.MethodForEditor).AnalyteName[i],
                        ((ScanMethod)AppSession.MethodForEditor).SolutionNr[i],
                        ((ScanMethod)AppSession.MethodForEditor).StandardConcentration[i],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 0],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 1],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 2],
                        ((ScanMethod)AppSession.MethodForEditor).VolumeConcentration[i, 3]);

                }
                AnalyteTableItems[i] = AnalyteTableItem;
            }

            // Set Concentration unit spinner
            Spinner spinnerUnit = (Spinner)FindViewById(Resource.Id.spinner_ConUnit);
            string[] ConUnitsArray = Resources.GetStringArray(Resource.Array.ConcentrationUnits);
            int iConUnitIndex = 0;
            // Only the ToString text is compared, as in SetDefaultmethodAnalysis, and the last
            // matching entry sets the index.
            if (((ScanMethod)AppSession.MethodForEditor).ConcentrationUnit != null)
            {
                for (int i = 0; i < ConUnitsArray.Length; i++)
                {
                    if (ConUnitsArray[i] == ((ScanMethod)AppSession.MethodForEditor).ConcentrationUnit.ToString())
                    {
                        iConUnitIndex = i;
                    }
                }
            }
            else
            {
                ((ScanMethod)AppSession.MethodForEditor).ConcentrationUnit = new FixedUnit("mg/l", "Concentration", "c");
            }

            // ignore this spinner for now, since we are going to change it by ourselfs 
            IgnoreConcentrationUnitSelected = true;
            // When the unit was null, the new mg/l unit is stored on the method, but the spinner
            // still shows index 0, the first ConcentrationUnits entry.
            spinnerUnit.SetSelection(iConUnitIndex);
            IgnoreConcentrationUnitSelected = false;

            // Set sample volume
            FindViewById<EditText>(Resource.Id.sampleVol).Text = ((ScanMethod)AppSession.MethodForEditor).SampleVolume.ToString();

            // Set sample volume
            FindViewById<EditText>(Resource.Id.cellvol).Text = ((ScanMethod)AppSession.MethodForEditor).CellVolume.ToString();

            // Set Radio buttons
            if (((ScanMethod)AppSession.MethodForEditor).PeakValue == enumUsePeakValue.PeakHeight)
            {
                // Same mapping as in SetDefaultmethodAnalysis: PeakSumSlopes checks
                // rbs_Peak_Height_and_Area.
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height_and_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height).Checked = true;
            }
            else if (((ScanMethod)AppSession.MethodForEditor).PeakValue == enumUsePeakValue.PeakArea)
            {
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height_and_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Area).Checked = true;
            }
            else if (((ScanMethod)AppSession.MethodForEditor).PeakValue == enumUsePeakValue.PeakSumSlopes)
            {
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Area).Checked = false;
                FindViewById<RadioButton>(Resource.Id.rbs_Peak_Height_and_Area).Checked = true;
            }

            // this is the first current index in the analyte table
            PeakTableCurrentIndex = 0;
            // show peaks 1 - 4
            FindViewById<LinearLayout>(Resource.Id.headerPeaks).Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.headerPeaksPreview).Visibility = ViewStates.Invisible;

            //Set peak table items
            for (int i = 0; i < 4; i++)
            {
                // Peak slots use the same null-or-empty name test as analyte slots, so slot k is
                // filled or cleared in both arrays together.
                PeakTableItem PeakTableItem = null;
                if (!string.IsNullOrEmpty(((ScanMethod)AppSession.MethodForEditor).AnalyteName[i]))
                {
                    PeakTableItem = new PeakTableItem(((ScanMethod)AppSession.MethodForEditor).AnalyteName[i],
                        ((ScanMethod)AppSession.MethodForEditor).EPeaks[i],
                        ((ScanMethod)AppSession.MethodForEditor).AnalytePeakAutodetect[i],
                        ((ScanMethod)AppSession.MethodForEditor).EPeakLeft[i],
                        ((ScanMethod)AppSession.MethodForEditor).EPeakRight[i]);
                }

                PeakTableItems[i] = PeakTableItem;
            }
            // Both tables are drawn only after all four slots of both arrays have been set.
            FillTableAnalytes();
            FillTablePeaks();

            // PeakWindow is shown through its ToString text, like the two volume fields above.
            FindViewById<EditText>(Resource.Id.PeakWindow).Text = ((ScanMethod)AppSession.MethodForEditor).PeakWindow.ToString();
        }


    }
}
