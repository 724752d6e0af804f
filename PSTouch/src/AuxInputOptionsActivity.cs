/*
 * An Android screen for browsing, choosing, adding, editing and deleting auxiliary input types
 * kept in an AuxiliaryInputCollection. OnCreate builds the collection, wires the views and
 * keyboards, then ReFillList copies the collection into the AuxInputTypes list and a spinner
 * adapter so that spinner positions match list indexes. A spinner selection sets SelectedAuxIndex
 * and SelectedAuxInput, and SetSelectedAuxInputUI shows the item in read-only labels or in edit
 * fields, depending on EditMode. The Add, Edit, Delete and Save handlers change the collection,
 * call its save methods, then call ReFillList to rebuild the spinner. The set-selected button
 * writes the choice to settings and to the connection, then leaves through OnBackPressed.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using com.calnoren.pstouch.AuxInput;
using CalnoRen;
using CalnoRen.AuxInput;
using CalnoRen.Data;
using CalnoRen.Techniques;
using CalnoRen.Units;
using Unit = CalnoRen.Units.Unit;

namespace com.calnoren.pstouch
{
    [Activity(Label = "", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/AppThemePhone",
         ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustNothing)]
    public class AuxInputOptionsActivity : Activity
    {
        /// <summary>
        /// Length in seconds of the window in which a second Delete press confirms a removal.
        /// </summary>
        private static int interval = 3;
        /// <summary>
        /// Starts one full interval in the past, so the first Delete press finds elapsedSeconds at
        /// least 3 and takes the prompt branch, not the confirm branch. The Delete handler uses
        /// this as its timestamp, whatever its name says.
        /// </summary>
        private long timeLastBackButtonPress = (DateTime.Now.Ticks - (interval*TimeSpan.TicksPerSecond));

        #region Variables

        #region Fields
        private Spinner SpinnerAuxType;
        private TextView TxtViewAuxName;
        private EditTextExtended TxtEditAuxName;
        private TextView TxtViewAuxDescription;
        private EditTextExtended TxtEditAuxDescription;
        private TextView TxtViewAuxOffset;
        private EditTextExtended TxtEditAuxOffset;

        private TextView TxtViewAuxSlope;
        private EditTextExtended TxtEditAuxSlope;
        private TextView TxtViewAuxUnit;
        private EditTextExtended TxtEditAuxUnit;
        private TextView TxtViewAuxQuantity;
        private EditTextExtended TxtEditAuxQuantity;
        private TextView TxtViewAuxSymbol;
        private EditTextExtended TxtEditAuxSymbol;


        private Button BtnAddAux;
        private Button BtnEditAux;
        private Button BtnDeleteAux;
        
        private Button BtnSetSelectedAux;
        private Button BtnSaveAux;
        private LinearLayout LayoutSaveButton;
        /// <summary>
        /// SelectedAuxInput and SelectedAuxIndex are set by the spinner handler.
        /// SetSelectedAuxTypeOnSpinner also sets SelectedAuxInput. Save and Delete act on this
        /// pair.
        /// </summary>
        private AuxiliaryInputType SelectedAuxInput;
        private int SelectedAuxIndex;

        /// <summary>
        /// A copy of the collection taken by ReFillList. Its order matches the spinner's name
        /// array, so spinner position i is AuxInputTypes[i].
        /// </summary>
        private List<AuxiliaryInputType> AuxInputTypes;
        private ArrayAdapter<string> AdapterAuxInputTypes;
        /// <summary>
        /// Backing field for EditMode. Writing it directly skips all the visibility and button
        /// updates that the property setter makes.
        /// </summary>
        private bool _editMode = false;
        /// <summary>
        /// Counts Delete presses inside the current confirmation window. A removal happens only
        /// when it reaches exactly 2.
        /// </summary>
        private int deleteClickCount;





        #endregion


        #region Activity Lifetime Methods

        /// <summary>
        /// The order matters here. SetContentView must run before InitUI can find views, and InitUI
        /// must fill the fields before the keyboard registration and before ReFillList, which uses
        /// SpinnerAuxType. The collection is created before any of these.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            AppSession.AuxInputOptionsActivity = this;
            AuxiliaryInputCollection = new AuxiliaryInputCollection();
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.auxiliaryinput);
            InitUI();
            RegisterFieldsSoftKeyboard();
            RegisterCustomKeyboard();
            ReFillList();

        }

        #endregion

        #region Initialization
        /// <summary>
        /// Finds each view and hooks the touch and selection handlers. Each button acts on
        /// MotionEventActions.Up, not on Click.
        /// </summary>
        public void InitUI()
        {
            SpinnerAuxType = FindViewById<Spinner>(Resource.Id.spinnerAuxType);
            // Updates the selected index and item, and refreshes the displayed fields, whenever
            // the spinner reports a selection.
            SpinnerAuxType.ItemSelected += SpinnerAuxTypeOnItemSelected;
            TxtViewAuxName = FindViewById<TextView>(Resource.Id.txtViewAuxName);
            TxtEditAuxName = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxName);
            TxtViewAuxDescription = FindViewById<TextView>(Resource.Id.txtViewAuxDescription);
            TxtEditAuxDescription = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxDescription);
            TxtViewAuxOffset = FindViewById<TextView>(Resource.Id.txtViewAuxOffset);
            TxtEditAuxOffset = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxOffset);

            TxtViewAuxSlope = FindViewById<TextView>(Resource.Id.txtViewAuxSlope);
            TxtEditAuxSlope = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxSlope);
            TxtViewAuxUnit = FindViewById<TextView>(Resource.Id.txtViewAuxUnit);
            TxtEditAuxUnit = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxUnit);
            TxtViewAuxQuantity = FindViewById<TextView>(Resource.Id.txtViewAuxQuantity);
            TxtEditAuxQuantity = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxQuantity);
            TxtViewAuxSymbol = FindViewById<TextView>(Resource.Id.txtViewAuxSymbol);
            TxtEditAuxSymbol = FindViewById<EditTextExtended>(Resource.Id.txtEditAuxSymbol);

            BtnAddAux = FindViewById<Button>(Resource.Id.btnAddAux);
            BtnEditAux = FindViewById<Button>(Resource.Id.btnEditAux);
            BtnDeleteAux = FindViewById<Button>(Resource.Id.btnDeleteAux);
            
            BtnSetSelectedAux = FindViewById<Button>(Resource.Id.btnSetSelectedAux);
            BtnSaveAux = FindViewById<Button>(Resource.Id.btnSaveAux);
            LayoutSaveButton = FindViewById<LinearLayout>(Resource.Id.layout_auxinput_editMode);

            BtnSetSelectedAux.Touch += BtnSetSelectedAuxOnTouch;
            BtnAddAux.Touch += BtnAddAuxOnTouch;
            BtnSaveAux.Touch += BtnSaveAuxOnTouch;
            BtnDeleteAux.Touch += BtnDeleteAuxOnTouch;
            BtnEditAux.Touch += BtnEditAuxOnTouch;
            // Touching the scroll background takes focus from the edit fields and closes the
            // keyboard.
            FindViewById<ScrollView>(Resource.Id.scrollViewAuxOptions).Touch += AuxInputOptionsActivityOnTouch;





        }

        #endregion




        #region Events

        #region Activity Events

        /// <summary>
        /// Pushes the current selection to the settings screen, and to the connection if connected,
        /// on every back press. When the soft keyboard is open, the first press only closes it and
        /// the activity stays.
        /// </summary>
        public override void OnBackPressed()
        {
            AppSession.SettingsActivity.UpdateAuxSelected();
            if (AppSession.IsConnected)
            {
                AppSession.Comm.AuxInputSelected = AuxiliaryInputCollection.AuxInputSelected;
            }
            if (AppSession.SoftKeyboard.KeyBoardOpened)
            {
                AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<LinearLayout>(Resource.Id.layoutMaster));
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Moves focus to the master layout so no editor keeps the cursor, closes the keyboard if
        /// it is open, then passes the event to the scroll view's own OnTouchEvent so it still
        /// scrolls.
        /// </summary>
        private void AuxInputOptionsActivityOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            FindViewById<LinearLayout>(Resource.Id.layoutMaster).RequestFocus();
            if (AppSession.SoftKeyboard.KeyBoardOpened)
            {
                AppSession.SoftKeyboard.CloseSoftKeyboard(FindViewById<LinearLayout>(Resource.Id.layoutMaster));
            }
            ((ScrollView)sender).OnTouchEvent(touchEventArgs.Event);
        }





        #endregion


        /// <summary>
        /// Text fields get a plain or word-capitalising keyboard. Offset and slope are attached
        /// separately with numeric input.
        /// </summary>
        private void RegisterFieldsSoftKeyboard()
        {
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxName, this, Android.Text.InputTypes.TextFlagCapWords);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxDescription, this, Android.Text.InputTypes.Null);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxUnit, this, Android.Text.InputTypes.TextFlagCapWords);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxQuantity, this, Android.Text.InputTypes.TextFlagCapWords);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxSymbol, this, Android.Text.InputTypes.Null);

        }

        /// <summary>
        /// Offset and slope accept signed decimal input, so values such as -0.5 can be typed.
        /// BtnSaveAuxOnTouch later parses them with float.TryParse.
        /// </summary>
        private void RegisterCustomKeyboard()
        {
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxOffset, this,
                Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal);
            AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(TxtEditAuxSlope, this,
                Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal);
        }


        /// <summary>
        /// No bounds check. The index must be within AuxInputTypes, otherwise the list indexer
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private AuxiliaryInputType GetAuxInputType(int index) {
            return AuxInputTypes[index];
        }

        /// <summary>
        /// Builds the names in the same order as AuxInputTypes, which keeps spinner positions and
        /// list indexes matched.
        /// </summary>
        private string [] GetAuxInputTypeNames()
        {
            
            var auxInputTypeNames = new string[AuxInputTypes.Count];
            for (int i = 0; i < AuxInputTypes.Count; i++) {
                auxInputTypeNames[i] = AuxInputTypes[i].Name;
            }
            return auxInputTypeNames;

        }

        

        /// <summary>
        /// Enables Edit and Delete from the selected item's IsReadOnly flag. Edit also requires Add
        /// to be enabled, which is false while in edit mode. Trace: after EditMode = true, Add is
        /// disabled, so Edit stays disabled and Delete stays enabled only for a writable item. A
        /// read-only item greys out both buttons.
        /// </summary>
        private void EnableEditMode()
        {
            var isReadWrite = !SelectedAuxInput.IsReadOnly;

            BtnEditAux.Enabled = isReadWrite && BtnAddAux.Enabled;
            BtnDeleteAux.Enabled = isReadWrite;

            BtnEditAux.SetBackgroundResource(BtnEditAux.Enabled ? Resource.Drawable.buttonPSstyle : Resource.Drawable.grey_background);
            BtnDeleteAux.SetBackgroundResource(BtnDeleteAux.Enabled ? Resource.Drawable.buttonPSstyle : Resource.Drawable.grey_background);
        }



        #region Custom Properties

        /// <summary>
        /// The setter stores the value first, then swaps labels and editors, shows the save layout,
        /// disables Add, Edit and Set while editing, and repaints each button from its Enabled
        /// state.
        /// </summary>
        protected bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                SetVisibilityEditFields(value);
                BtnDeleteAux.Enabled = value;
                LayoutSaveButton.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                BtnAddAux.Enabled = !value;
                BtnEditAux.Enabled = !value;
                BtnSetSelectedAux.Enabled = !value;
                BtnEditAux.SetBackgroundResource(BtnEditAux.Enabled ? Resource.Drawable.buttonPSstyle : Resource.Drawable.grey_background);
                BtnDeleteAux.SetBackgroundResource(BtnDeleteAux.Enabled ? Resource.Drawable.buttonPSstyle : Resource.Drawable.grey_background);
                BtnAddAux.SetBackgroundResource(BtnAddAux.Enabled ? Resource.Drawable.buttonPSstyle : Resource.Drawable.grey_background);
                BtnSetSelectedAux.SetBackgroundResource(BtnSetSelectedAux.Enabled ? Resource.Drawable.buttonPSstyle : Resource.Drawable.grey_background);
            }
        }

        /// <summary>
        /// Shows exactly one view from each label and editor pair: editors while editing, labels
        /// otherwise.
        /// </summary>
        private void SetVisibilityEditFields(bool isEditable)
        {
            TxtViewAuxName.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxName.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;
            TxtViewAuxDescription.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxDescription.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;
            TxtViewAuxOffset.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxOffset.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;

            TxtViewAuxSlope.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxSlope.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;
            TxtViewAuxUnit.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxUnit.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;
            TxtViewAuxQuantity.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxQuantity.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;
            TxtViewAuxSymbol.Visibility = isEditable ? ViewStates.Gone : ViewStates.Visible;
            TxtEditAuxSymbol.Visibility = isEditable ? ViewStates.Visible : ViewStates.Gone;

            // Reads EditMode, which is already up to date because the setter assigns _editMode
            // before calling this. The spinner is disabled and dimmed to half alpha while editing,
            // so the selection cannot change in the middle of an edit.
            SpinnerAuxType.Enabled = !EditMode;
            SpinnerAuxType.Alpha = SpinnerAuxType.Enabled ? 1 : 0.5f;

        }


        #endregion


        #region Button OnTouch events

        /// <summary>
        /// Down shows the pressed background and Move restores it. Up enters edit mode, then copies
        /// the selected item into the edit fields.
        /// </summary>
        private void BtnEditAuxOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            switch (touchEventArgs.Event.Action) {
                case MotionEventActions.Down:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSPressedstyle);
                    break;
                case MotionEventActions.Move:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSstyle);                    
                    break;
                case MotionEventActions.Up:
                    EditMode = true;
                    SetSelectedAuxInputUI();
                    break;
            }
        }

        /// <summary>
        /// Removal needs two Up presses within the interval. Trace: the first press at t=0 has
        /// elapsed &gt;= 3, so the count is set to 1, a toast is shown and the time is stamped. A
        /// second press at t=1 has elapsed 1 &lt; 3, so the count becomes 2 and the item is
        /// removed. The stamp is not renewed on the second press, so the window is measured from
        /// the first press.
        /// </summary>
        private void BtnDeleteAuxOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            switch (touchEventArgs.Event.Action)
            {
                case MotionEventActions.Down:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSPressedstyle);
                    break;
                case MotionEventActions.Move:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSstyle);
                    break;
                case MotionEventActions.Up:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSstyle);
                    
                                    // Integer division truncates, so 2.9 seconds counts as 2 and
                                    // still confirms.
                                    long elapsedSeconds = (DateTime.Now.Ticks - timeLastBackButtonPress) / TimeSpan.TicksPerSecond;
                                    if (elapsedSeconds >= interval) {
                                        deleteClickCount = 1;
                                        Toast.MakeText(this, "Remove " + SelectedAuxInput.Name + "? Press again to confirm.", ToastLength.Long)
                                            .Show();
                                        timeLastBackButtonPress = DateTime.Now.Ticks;
                                    }
                                    else if (elapsedSeconds < interval) {
                                        deleteClickCount++;
                                    }

                                    if (deleteClickCount == 2)
                                    {
                                        AuxiliaryInputCollection.Remove(SelectedAuxIndex);

                                        // Keeps the saved selection pointing at the same item.
                                        // Deleting the selected item resets the selection to 0.
                                        // Deleting an earlier item shifts it down by one, so
                                        // selected 3 with item 1 deleted becomes 2. Deleting a
                                        // later item leaves it unchanged.
                                        if (SelectedAuxIndex == AppSession.Settings.AuxInputSelectedIndex) { 
                                            AppSession.Settings.AuxInputSelectedIndex = 0;
                                        }
                                        else if (SelectedAuxIndex < AppSession.Settings.AuxInputSelectedIndex) {
                                            AppSession.Settings.AuxInputSelectedIndex--;
                                        }

                                        // Saves after the index fix, then rebuilds the spinner,
                                        // which reselects the settings index, then leaves edit
                                        // mode and shows the first item.
                                        AuxiliaryInputCollection.SaveToSettings();
                                        ReFillList();
                                        EditMode = false;
                                        SpinnerAuxType.SetSelection(0); //spinner gets refreshed so set first item
                                        
                                    }



                    break;
            }
        }

        /// <summary>
        /// Both numbers are parsed before anything else. On failure a toast is shown and the
        /// handler breaks, leaving the item unchanged and the screen still in edit mode.
        /// </summary>
        private void BtnSaveAuxOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            switch (touchEventArgs.Event.Action)
            {
                case MotionEventActions.Down:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSPressedstyle);
                    break;
                case MotionEventActions.Move:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSstyle);
                    break;
                case MotionEventActions.Up:
                    float offset, slope;
                    if (!float.TryParse(TxtEditAuxOffset.Text, out offset) || !float.TryParse(TxtEditAuxSlope.Text, out slope))
                    {
                        Toast.MakeText(this, "Enter a number for offset and slope.", ToastLength.Long).Show();
                        break;
                    }
                    SelectedAuxInput.Name = TxtEditAuxName.Text;
                    SelectedAuxInput.Description = TxtEditAuxDescription.Text;
                    // Offset and slope were parsed above with the current culture's decimal
                    // separator.
                    SelectedAuxInput.Offset = offset;
                    SelectedAuxInput.Slope = slope;
                    // SetSelectedAuxInputUI fills these three fields from Unit.Symbol,
                    // Unit.Quantity and Unit.Abbreviation.
                    SelectedAuxInput.Unit = new FixedUnit(TxtEditAuxUnit.Text, TxtEditAuxQuantity.Text, TxtEditAuxSymbol.Text);

                    AuxiliaryInputCollection.SaveEditsToItem(SelectedAuxIndex,  SelectedAuxInput);
                    // Edit mode is turned off before ReFillList, so the refresh inside it fills
                    // the labels. ReFillList reselects the settings index, and the SetSelection
                    // call that follows returns the spinner to the edited item.
                    EditMode = false;
                    ReFillList();
                    SpinnerAuxType.SetSelection(SelectedAuxIndex);
                    break;
            }
        }

        /// <summary>
        /// Up appends a writable item with name "custom", offset 0, slope 1 and the Volt unit. The
        /// new item is last, so its index is Count - 1.
        /// </summary>
        private void BtnAddAuxOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            switch (touchEventArgs.Event.Action)
            {
                case MotionEventActions.Down:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSPressedstyle);
                    break;
                case MotionEventActions.Move:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSstyle);
                    break;
                case MotionEventActions.Up:
                    var newAuxInput = new AuxiliaryInputType(false, "custom", "enter description here", 0,1,new Volt());
                    AuxiliaryInputCollection.Add(newAuxInput);
                    
                    ReFillList();
                    // ReFillList selected the saved settings index, so this moves the spinner to
                    // the new last item.
                    var auxTypeIndex = AuxiliaryInputCollection.Count - 1;
                    //spinner gets refreshed so set last item as selected
                    SetSelectedAuxTypeOnSpinner(auxTypeIndex);
                    TxtEditAuxName.RequestFocus();
                    EditMode = true;
                    break;
            }
        }

        /// <summary>
        /// Sets SelectedAuxInput at once, without waiting for the spinner handler. The index must
        /// be within AuxInputTypes, because the indexer is not guarded.
        /// </summary>
        private void SetSelectedAuxTypeOnSpinner(int auxTypeIndex)
        {
            SpinnerAuxType.SetSelection(auxTypeIndex);
            SelectedAuxInput = AuxInputTypes[auxTypeIndex];
        }


        /// <summary>
        /// Up stores the spinner position and the item in the collection, serialises the item into
        /// settings, sends it to the connection when connected, refreshes the settings screen, then
        /// calls OnBackPressed. The activity leaves even when nothing is selected.
        /// </summary>
        private void BtnSetSelectedAuxOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            switch (touchEventArgs.Event.Action)
            {
                case MotionEventActions.Down:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSPressedstyle);
                    break;
                case MotionEventActions.Move:
                    ((Button)sender).SetBackgroundResource(Resource.Drawable.buttonPSstyle);

                    break;
                case MotionEventActions.Up:
                    if (SelectedAuxInput != null) {
                        AuxiliaryInputCollection.AuxInputSelectedIndex = SpinnerAuxType.SelectedItemPosition;

                        AuxiliaryInputCollection.AuxInputSelected = SelectedAuxInput;
                        AppSession.Settings.AuxInputTypeSelected = AuxiliaryInputCollection.AuxInputSelected.Serialize();

                        if (AppSession.IsConnected) {
                            AppSession.Comm.AuxInputSelected = AuxiliaryInputCollection.AuxInputSelected;
                        }

                        AppSession.SettingsActivity.UpdateAuxSelected();
                    }
                    OnBackPressed();

                    break;
            }
        }
        #endregion

        /// <summary>
        /// Fills either the labels or the editors, chosen by EditMode, after updating the Edit and
        /// Delete buttons. Offset and slope use the current culture's ToString, the same culture
        /// float.TryParse uses on save, so the values round-trip.
        /// </summary>
        private void SetSelectedAuxInputUI()
        {
            EnableEditMode();
            if (!EditMode)
            {
                TxtViewAuxName.Text = SelectedAuxInput.Name;
                TxtViewAuxDescription.Text = SelectedAuxInput.Description;
                TxtViewAuxOffset.Text = SelectedAuxInput.Offset.ToString();
                TxtViewAuxSlope.Text = SelectedAuxInput.Slope.ToString();
                TxtViewAuxUnit.Text = SelectedAuxInput.Unit.Symbol;
                TxtViewAuxQuantity.Text = SelectedAuxInput.Unit.Quantity;
                TxtViewAuxSymbol.Text = SelectedAuxInput.Unit.Abbreviation;
            }
            else
            {
                TxtEditAuxName.Text = SelectedAuxInput.Name;
                TxtEditAuxDescription.Text = SelectedAuxInput.Description;
                TxtEditAuxOffset.Text = SelectedAuxInput.Offset.ToString();
                TxtEditAuxSlope.Text = SelectedAuxInput.Slope.ToString();
                TxtEditAuxUnit.Text = SelectedAuxInput.Unit.Symbol;
                TxtEditAuxQuantity.Text = SelectedAuxInput.Unit.Quantity;
                TxtEditAuxSymbol.Text = SelectedAuxInput.Unit.Abbreviation;
                TxtEditAuxName.RequestFocus();
            }

            
        }

        /// <summary>
        /// Reads the position from the spinner and looks the item up in AuxInputTypes, so the two
        /// stay matched only while ReFillList has rebuilt both together.
        /// </summary>
        private void SpinnerAuxTypeOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SelectedAuxIndex = ((Spinner)sender).SelectedItemPosition;
            SelectedAuxInput = GetAuxInputType(SelectedAuxIndex);
            SetSelectedAuxInputUI();
        }



        #endregion

        #endregion




        /// <summary>
        /// Created new in OnCreate. ReFillList, the button handlers and OnBackPressed all read it.
        /// </summary>
        public AuxiliaryInputCollection AuxiliaryInputCollection { get => _auxiliaryInputCollection; set => _auxiliaryInputCollection = value; }
        private AuxiliaryInputCollection _auxiliaryInputCollection;

        /// <summary>
        /// Rebuilds the list and a new adapter on each call, then resets the spinner to
        /// AppSession.Settings.AuxInputSelectedIndex. Callers that want a different item must call
        /// SetSelection afterwards, as the Save and Add handlers do.
        /// </summary>
        private void ReFillList()
        {
            
            AuxInputTypes = new List<AuxiliaryInputType>();
            foreach (var auxType in AuxiliaryInputCollection)
            {
                AuxInputTypes.Add(auxType);
            }

            AdapterAuxInputTypes = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, GetAuxInputTypeNames());
            AdapterAuxInputTypes.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            SpinnerAuxType.Adapter = AdapterAuxInputTypes;
            SetSelectedAuxTypeOnSpinner(AppSession.Settings.AuxInputSelectedIndex);
            if (SelectedAuxInput != null)
            {
                SetSelectedAuxInputUI();
            }
            
        }
    }
}
