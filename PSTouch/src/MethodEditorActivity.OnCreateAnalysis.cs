/*
 * Wires up the analysis part of the method editor after its layout has been inflated. It looks up
 * by resource id the radio buttons, the analyte and peak fields, the concentration unit spinner
 * and a few single fields. It attaches the app's soft keyboard to each editable field with a
 * chosen Android input type and subscribes change handlers. Radio buttons are added to per-group
 * collections, and the views of four analyte columns and four peak columns are added, in a fixed
 * order, to AnalyteTableInputs and PeaksTableInputs. Edits in the two tables go to
 * AnalysisInputFieldOnTextChanged, while the potential limits and the cell control field go to
 * InputFieldOnTextChanged.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;


namespace com.calnoren.pstouch
{
    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Must run only after the content view holding all these ids is set. FindViewById returns
        /// null for an id that is not in the current hierarchy, and the next member access or event
        /// subscription would then throw. Every subscription uses += and every list call appends,
        /// so a second call on the same activity would register each handler twice and add each
        /// view to the lists again.
        /// </summary>
        public void OnCreateAnalysis()
        {
            //Determination type radio buttons
            RadioGroupDetermination.Add(FindViewById<RadioButton>(Resource.Id.analytes_determination_type_simple));
            RadioGroupDetermination.Add(FindViewById<RadioButton>(Resource.Id.analytes_determination_type_multi));

            // CheckedChange is raised whenever a button's checked state flips, to checked as well
            // as to unchecked, so the shared handler runs for both directions. The sender tells
            // which button changed and the args' IsChecked gives its new state.
            FindViewById<RadioButton>(Resource.Id.analytes_determination_type_simple).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessDeterminationRadioButtonClick);
            FindViewById<RadioButton>(Resource.Id.analytes_determination_type_multi).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessDeterminationRadioButtonClick);

            // Analytes
            RadioGroupAnalytes.Add(FindViewById<RadioButton>(Resource.Id.analytes_1));
            RadioGroupAnalytes.Add(FindViewById<RadioButton>(Resource.Id.analytes_2));

            // The two analyte buttons follow the same pattern as the determination buttons: one
            // shared handler that sees the sender and IsChecked for each state change.
            FindViewById<RadioButton>(Resource.Id.analytes_1).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessAnalytesRadioButtonClick);
            FindViewById<RadioButton>(Resource.Id.analytes_2).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessAnalytesRadioButtonClick);

            // The table's left and right arrows are plain LinearLayouts wired through Touch rather
            // than Click, so their handlers receive MotionEvents and decide themselves which touch
            // action counts as a press.
            FindViewById<LinearLayout>(Resource.Id.analyte_scroll_left).Touch += TableAnalytesPreviousOnTouch;
            FindViewById<LinearLayout>(Resource.Id.analyte_scroll_right).Touch += TableAnalytesNextOnTouch;

            //create the analysis input fields for each analyte
            //ANALYTES
            //Names
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditTextExtended>(Resource.Id.analytes_1_name), this, InputTypes.ClassText | InputTypes.TextFlagCapWords);
            // The same view is looked up twice by id: once as EditTextExtended for the keyboard
            // attachment and once as EditText for the subscription. ClassText with
            // TextFlagCapWords asks for a text keyboard that capitalises the first letter of each
            // word.
            FindViewById<EditText>(Resource.Id.analytes_1_name).TextChanged += AnalysisInputFieldOnTextChanged;
            // The same two steps repeat for analytes 2 to 4. A new field behaves like the others
            // only if it gets both the keyboard attachment and the TextChanged subscription.
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditTextExtended>(Resource.Id.analytes_2_name), this, InputTypes.ClassText | InputTypes.TextFlagCapWords);
            FindViewById<EditText>(Resource.Id.analytes_2_name).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditTextExtended>(Resource.Id.analytes_3_name), this, InputTypes.ClassText | InputTypes.TextFlagCapWords);
            FindViewById<EditText>(Resource.Id.analytes_3_name).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditTextExtended>(Resource.Id.analytes_4_name), this, InputTypes.ClassText | InputTypes.TextFlagCapWords);
            FindViewById<EditText>(Resource.Id.analytes_4_name).TextChanged += AnalysisInputFieldOnTextChanged;

            //Peak numbers
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_1_peak), this, InputTypes.ClassNumber);
            // Peak numbers request ClassNumber without the decimal or signed flags, so the
            // requested keyboard is for whole numbers with no decimal point and no minus sign.
            FindViewById<EditText>(Resource.Id.analytes_1_peak).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_2_peak), this, InputTypes.ClassNumber);
            FindViewById<EditText>(Resource.Id.analytes_2_peak).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_3_peak), this, InputTypes.ClassNumber);
            FindViewById<EditText>(Resource.Id.analytes_3_peak).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_4_peak), this, InputTypes.ClassNumber);
            FindViewById<EditText>(Resource.Id.analytes_4_peak).TextChanged += AnalysisInputFieldOnTextChanged;

            //Concentrations
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_1_conc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            // Concentrations, expected concentrations, detection limits and both tolerances add
            // NumberFlagDecimal but not NumberFlagSigned, so a value such as 2.5 can be typed but
            // a minus key is not requested.
            FindViewById<EditText>(Resource.Id.analytes_1_conc).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_2_conc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_2_conc).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_3_conc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_3_conc).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_4_conc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_4_conc).TextChanged += AnalysisInputFieldOnTextChanged;

            //Expected concentrations
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_1_expconc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            // Expected concentrations use the same unsigned decimal input type and the same shared
            // handler as the concentrations above.
            FindViewById<EditText>(Resource.Id.analytes_1_expconc).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_2_expconc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_2_expconc).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_3_expconc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_3_expconc).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_4_expconc), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_4_expconc).TextChanged += AnalysisInputFieldOnTextChanged;

            //Detection limits
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_1_LODLLOQ), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            // Each LODLLOQ field gets the same decimal input type and reports to the shared
            // analysis handler like every other analyte field.
            FindViewById<EditText>(Resource.Id.analytes_1_LODLLOQ).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_2_LODLLOQ), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_2_LODLLOQ).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_3_LODLLOQ), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_3_LODLLOQ).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_4_LODLLOQ), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_4_LODLLOQ).TextChanged += AnalysisInputFieldOnTextChanged;

            //Lower tolerances
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_1_tolerancelow), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            // Lower and upper tolerances are separate fields per analyte, and all of them feed one
            // handler. The handler is called on every text change in any of them and must use the
            // sender to tell which field and which analyte changed.
            FindViewById<EditText>(Resource.Id.analytes_1_tolerancelow).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_2_tolerancelow), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_2_tolerancelow).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_3_tolerancelow), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_3_tolerancelow).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_4_tolerancelow), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_4_tolerancelow).TextChanged += AnalysisInputFieldOnTextChanged;

            //Upper tolerances
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_1_tolerancehigh), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_1_tolerancehigh).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_2_tolerancehigh), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_2_tolerancehigh).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_3_tolerancehigh), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_3_tolerancehigh).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.analytes_4_tolerancehigh), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.analytes_4_tolerancehigh).TextChanged += AnalysisInputFieldOnTextChanged;

            //Add nested objects to the analyte table input fields list
            AnalyteTableInputs.Add(FindViewById<View>(Resource.Id.analytes_1_header));
            // AnalyteTableInputs receives eight views per analyte: header, name, peak, conc,
            // expconc, LODLLOQ, tolerancelow and tolerancehigh. In a list that was empty before
            // this method, an entry's position is (analyte − 1) × 8 + offset. For example, analyte
            // 3's conc is at (3 − 1) × 8 + 3 = 19. This method adds 32 entries in all.
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_name));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_peak));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_conc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_expconc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_LODLLOQ));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_tolerancelow));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_1_tolerancehigh));
            // Analyte 2 starts at index 8 with its header, following the same eight-field order as
            // analyte 1.
            AnalyteTableInputs.Add(FindViewById<View>(Resource.Id.analytes_2_header));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_name));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_peak));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_conc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_expconc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_LODLLOQ));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_tolerancelow));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_2_tolerancehigh));
            AnalyteTableInputs.Add(FindViewById<View>(Resource.Id.analytes_3_header));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_name));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_peak));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_conc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_expconc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_LODLLOQ));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_tolerancelow));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_3_tolerancehigh));
            AnalyteTableInputs.Add(FindViewById<View>(Resource.Id.analytes_4_header));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_name));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_peak));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_conc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_expconc));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_LODLLOQ));
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_tolerancelow));
            // Any field added to the table needs to go at the same offset for all four analytes.
            // Otherwise the stride of eight no longer holds for the later columns.
            AnalyteTableInputs.Add(FindViewById(Resource.Id.analytes_4_tolerancehigh));

            // The explicit cast throws InvalidCastException if the view with this id is not a
            // Spinner.
            var mySpinner = (Spinner)FindViewById(Resource.Id.concentration_unit);
            // CreateFromResource fills the adapter from the concentration_units string array, so
            // the offered units and their positions come from that resource. SimpleSpinnerItem is
            // the layout of the collapsed spinner.
            var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.concentration_units, Android.Resource.Layout.SimpleSpinnerItem);
            // The open drop-down list uses its own item layout, which is why it is set separately
            // from the collapsed one.
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            mySpinner.Adapter = adapter;
            // Android usually reports the initial selection once the spinner is laid out, so
            // SpinnerConcentrationUnitOnItemSelected can run without the user choosing anything.
            mySpinner.ItemSelected += SpinnerConcentrationUnitOnItemSelected;



            // The potential limits get a signed decimal keyboard, so a minus key is offered for
            // them as it is for the peak fields below.
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.measured_potential_max), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            // Unlike the analyte and peak table fields, these two limits report to
            // InputFieldOnTextChanged and are not added to either table list.
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.measured_potential_min), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);

            ((EditText)FindViewById(Resource.Id.measured_potential_max)).TextChanged += InputFieldOnTextChanged;
            ((EditText)FindViewById(Resource.Id.measured_potential_min)).TextChanged += InputFieldOnTextChanged;

            //Peak type radio buttons
            RadioGroupPeaks.Add(FindViewById<RadioButton>(Resource.Id.radio_peaks_anodic));
            RadioGroupPeaks.Add(FindViewById<RadioButton>(Resource.Id.radio_peaks_cathodic));
            RadioGroupPeaks.Add(FindViewById<RadioButton>(Resource.Id.radio_peaks_custom));

            // All three peak-type buttons share one handler, which is called on each checked-state
            // change. Selecting one button can therefore produce a call for the button that
            // becomes checked and one for any button that becomes unchecked.
            FindViewById<RadioButton>(Resource.Id.radio_peaks_anodic).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessPeaksRadioButtonClick);
            FindViewById<RadioButton>(Resource.Id.radio_peaks_cathodic).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessPeaksRadioButtonClick);
            FindViewById<RadioButton>(Resource.Id.radio_peaks_custom).CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(ProcessPeaksRadioButtonClick);

            // The peaks table arrows use the same Touch-based wiring as the analyte arrows, each
            // with its own handler.
            FindViewById<LinearLayout>(Resource.Id.peaks_scroll_left).Touch += TablePeaksPreviousOnTouch;
            FindViewById<LinearLayout>(Resource.Id.peaks_scroll_right).Touch += TablePeaksNextOnTouch;

            //create the analysis input fields for each peak
            //PEAKS
            //Peak 1
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_1_center), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            // Centre, right and left bounds request ClassNumber with NumberFlagSigned and
            // NumberFlagDecimal, so a potential such as -0.25 can be entered.
            FindViewById<EditText>(Resource.Id.peaks_1_center).TextChanged += AnalysisInputFieldOnTextChanged;
            // The autocenter checkbox reports to the same handler as the text fields. The
            // handler's parameter type must therefore accept both TextChangedEventArgs and
            // CheckedChangeEventArgs, and toggling the box is treated like an edit of that peak.
            FindViewById<CheckBox>(Resource.Id.peaks_1_autocenter).CheckedChange += AnalysisInputFieldOnTextChanged;
            // For each peak, the right bound is wired before the left, and the table list below
            // keeps that order.
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_1_right), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_1_right).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_1_left), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_1_left).TextChanged += AnalysisInputFieldOnTextChanged;

            //Peak 2
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_2_center), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            // Peaks 2 to 4 repeat peak 1's wiring exactly: a signed decimal keyboard for centre,
            // right and left, with the checkbox and all three fields feeding the analysis handler.
            FindViewById<EditText>(Resource.Id.peaks_2_center).TextChanged += AnalysisInputFieldOnTextChanged;
            FindViewById<CheckBox>(Resource.Id.peaks_2_autocenter).CheckedChange += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_2_right), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_2_right).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_2_left), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_2_left).TextChanged += AnalysisInputFieldOnTextChanged;

            //Peak 3
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_3_center), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_3_center).TextChanged += AnalysisInputFieldOnTextChanged;
            FindViewById<CheckBox>(Resource.Id.peaks_3_autocenter).CheckedChange += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_3_right), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_3_right).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_3_left), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_3_left).TextChanged += AnalysisInputFieldOnTextChanged;

            //Peak 4
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_4_center), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_4_center).TextChanged += AnalysisInputFieldOnTextChanged;
            FindViewById<CheckBox>(Resource.Id.peaks_4_autocenter).CheckedChange += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_4_right), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_4_right).TextChanged += AnalysisInputFieldOnTextChanged;
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.peaks_4_left), this, InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal);
            FindViewById<EditText>(Resource.Id.peaks_4_left).TextChanged += AnalysisInputFieldOnTextChanged;

            //Add nested objects to the peaks table input fields list
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_1_header));
            // PeaksTableInputs receives six views per peak: header, centre header, centre,
            // autocenter, right and left. In a list that was empty before this method, an entry's
            // position is (peak − 1) × 6 + offset. For example, peak 2's right bound is at 6 + 4 =
            // 10. This method adds 24 entries in all.
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_1_center_header));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_1_center));
            // The entries are not all edit fields: headers and a CheckBox sit among them, so code
            // that walks the list must not assume every entry is an EditText.
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_1_autocenter));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_1_right));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_1_left));
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_2_header));
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_2_center_header));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_2_center));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_2_autocenter));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_2_right));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_2_left));
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_3_header));
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_3_center_header));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_3_center));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_3_autocenter));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_3_right));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_3_left));
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_4_header));
            PeaksTableInputs.Add(FindViewById<View>(Resource.Id.peaks_4_center_header));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_4_center));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_4_autocenter));
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_4_right));
            // Peak 4's left bound is the last entry added here, at index 23 when the list started
            // empty.
            PeaksTableInputs.Add(FindViewById(Resource.Id.peaks_4_left));

            // cell_control is a single unsigned decimal field outside both tables. Like the
            // potential limits, it reports to InputFieldOnTextChanged and is not added to either
            // table list.
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(FindViewById<EditText>(Resource.Id.cell_control), this, InputTypes.ClassNumber | InputTypes.NumberFlagDecimal);
            ((EditText)FindViewById(Resource.Id.cell_control)).TextChanged += InputFieldOnTextChanged;

        }
    }
}
