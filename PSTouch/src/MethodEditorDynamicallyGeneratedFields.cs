/*
 * Builds and drives the dynamically generated input rows of a method editor screen, keeping
 * everything in static state that Android event handlers share. Init must run first: it reads the
 * field definitions from an XML stream into InputFieldDic and picks a default applied current
 * range, and the builder methods later read those definitions. Spinner and checkbox handlers write
 * user choices into the static Method or AppSession.MethodForEditor, add or remove mixed-mode
 * stages and multistep levels through their recycler adapters, and toggle row visibility. They
 * then ask the MethodEditorActivity to validate, unless a method is still loading. MethodToScreen
 * passes a method to CopyData with Direction.ToScreen.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.calnoren.pstouch
{
    public static partial class MethodEditorDynamicallyGeneratedFields
    {
        /// <summary>
        /// All fields here are static, so one set of views, adapters and lists is shared by every
        /// editor screen in the process, and the handlers below read whatever was stored last.
        /// </summary>
        public static Android.Widget.Spinner CurrentRangeSpinnerOCP = null;

        public static Android.Widget.ArrayAdapter<string> AdapterCRSpinnerOCP = null;

        /// <summary>
        /// Holds the applied current range that counts as selected; Init sets it to the fifth
        /// supported range.
        /// </summary>
        public static CalnoRen.CurrentRange PreviousSelectedAppliedCR = null;

        public static System.Collections.Generic.Dictionary<int, InputField> rowInputs = new System.Collections.Generic.Dictionary<int, InputField>();

        /// <summary>
        /// Filled from the device capabilities in Init; it stays null when the capabilities report
        /// no applied ranges.
        /// </summary>
        public static System.Collections.Generic.List<CalnoRen.CurrentRange> SupportedAppliedRanges = null;

        public static AndroidX.RecyclerView.Widget.RecyclerView TechniqueStagesRecyclerView = null;

        public static MixedModeStages.MixedModeRecyclerListAdapter MixedModeRowsRecyclerAdapter = null;

        public static MultiStepLevels.MultiStepRecyclerListAdapter MultiStepRowsRecyclerAdapter = null;

        public static AndroidX.RecyclerView.Widget.RecyclerView MultiStepLevelsRecyclerView = null;

        public static AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager RecyclerViewLayoutManager = null;

        public static AndroidX.RecyclerView.Widget.ItemTouchHelper.Callback SimpleCallback = null;

        public static Android.Widget.ListView TechniqueStagesListView = null;

        public static Android.Widget.CheckBox CbMeasureIFwdReverse = null;

        public static AndroidX.RecyclerView.Widget.ItemTouchHelper MixedModeItemTouchHelper = null;

        /// <summary>
        /// The validation row lists keep the TextViews used to show validation results, one list
        /// per section (pretreatment, technique, mixed mode stages, multistep levels).
        /// </summary>
        public static System.Collections.Generic.List<Android.Widget.TextView> PretreatmentValidationRows = new System.Collections.Generic.List<Android.Widget.TextView>();

        public static System.Collections.Generic.List<Android.Widget.TextView> ValidationRows = new System.Collections.Generic.List<Android.Widget.TextView>();

        public static System.Collections.Generic.List<Android.Widget.TextView> MixedModeStagesValidationRows = new System.Collections.Generic.List<Android.Widget.TextView>();

        public static System.Collections.Generic.List<Android.Widget.TextView> MixedModeValidationRows = new System.Collections.Generic.List<Android.Widget.TextView>();

        public static System.Collections.Generic.List<Android.Widget.TextView> MultiStepLevelsValidationRows = new System.Collections.Generic.List<Android.Widget.TextView>();

        public static System.Collections.Generic.List<Android.Widget.TextView> MultiStepValidationRows = new System.Collections.Generic.List<Android.Widget.TextView>();

        /// <summary>
        /// Each tuple is one OCP-related row: Item1 is the field definition, Item2 the row
        /// container whose visibility is toggled, and Item3 the editor view. Item3 is cast to
        /// CheckBox for VersusOCP and to EditText for the time and criterion fields.
        /// </summary>
        public static System.Collections.Generic.List<System.Tuple<InputField, Android.Widget.LinearLayout, Android.Views.View>> OCPInputs = new System.Collections.Generic.List<System.Tuple<InputField, Android.Widget.LinearLayout, Android.Views.View>>();

        /// <summary>
        /// Used both as the context for new stage and level items and, cast to
        /// MethodEditorActivity, for the MethodLoading check and ValidateMethod calls.
        /// </summary>
        private static Android.App.Activity Activity = null;

        /// <summary>
        /// The handlers for mode, channel and mixed-mode stages write into this method object, so
        /// it must be set before those handlers fire.
        /// </summary>
        private static CalnoRen.Method Method = null;

        private static System.Collections.Generic.List<Android.Widget.LinearLayout> MultiStepLevelInputContainers = new System.Collections.Generic.List<Android.Widget.LinearLayout>();

        private static CalnoRen.MethodScript.PGStatModes _previousPGStatMode = CalnoRen.MethodScript.PGStatModes.LowSpeed;

        #region Inputfields-Lists
        #endregion

        /// <summary>
        /// Must be called before any builder or handler that reads InputFieldDic. A failed XML read
        /// throws out of Deserialize, and IsInited then stays unset.
        /// </summary>
        public static void Init(System.IO.Stream methodParamStream)
        {
            InputFields inputFields;
            System.Xml.Serialization.XmlSerializer ItemSerializer = new System.Xml.Serialization.XmlSerializer(typeof(InputFields));
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(methodParamStream))
            {
                inputFields = (InputFields)ItemSerializer.Deserialize(reader);
            }

            // Keys each definition by its Parameter through the indexer. If two inputs share a
            // parameter, the later one silently replaces the earlier one instead of throwing.
            foreach (InputField input in inputFields.Inputs)
            {
                InputFieldDic[input.Parameter] = input;
            }

            if (AppSession.Capabilities.SupportedAppliedRanges != null)
            {
                SupportedAppliedRanges = AppSession.Capabilities.SupportedAppliedRanges;
                // Index 4 is the fifth entry, so the supported list needs at least five ranges or
                // ArgumentOutOfRangeException is thrown here.
                PreviousSelectedAppliedCR = SupportedAppliedRanges[4];
            }

            IsInited = true;
        }

        private static void PGStatModeOnItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            SetPGStatMode(e.Position);
        }

        private static void SetPGStatMode(int position, bool validateMethod = true)
        {
            // The spinner position is used as an index into the dictionary's enumeration order, so
            // that order must match the order of the spinner items. For example, position 2 takes
            // the third key and casts it to PGStatModes.
            CalnoRen.MethodScript.PGStatModes selectedPGstatMode = (CalnoRen.MethodScript.PGStatModes)AppSession.PGStatModesDic.ElementAt(position).Key;

            Method.PGStatMode = selectedPGstatMode;

            // The device signal-train capabilities are updated for the new mode before the UI
            // reload, so the reload sees limits that match the mode.
            AppSession.MethodEditorActivity.SetDeviceSignalTrainCapabilities(Method, AppSession.Capabilities as CalnoRen.Devices.EmStatPicoCapabilities);
            // validateMethod is passed through, so callers can switch a mode without triggering
            // validation; the two false arguments are fixed for every call from here.
            AppSession.MethodEditorActivity.ReloadUIOnDeviceStateChange(validateMethod, false, false);
        }

        private static void PotentiostatChannelOnItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            SetPotentiostatChannel(e.Position);
        }

        /// <summary>
        /// Resets the selection to Default and then ORs in exactly one channel. Position 0 gives
        /// Default|Ch0, position 1 gives Default|Ch1, and any other position, such as 5, falls back
        /// to Default|Ch0.
        /// </summary>
        public static void SetPotentiostatChannel(int position)
        {
            Method.SelectedPotentiostatChannel = CalnoRen.PotentionstatChannels.Default;

            switch (position)
            {
                case 0:
                    Method.SelectedPotentiostatChannel |= CalnoRen.PotentionstatChannels.Ch0;
                    break;
                case 1:
                    Method.SelectedPotentiostatChannel |= CalnoRen.PotentionstatChannels.Ch1;
                    break;
                default:
                    Method.SelectedPotentiostatChannel |= CalnoRen.PotentionstatChannels.Ch0;
                    break;
            }
        }

        /// <summary>
        /// Maps 0 to Ch0 and 1 to Ch1; any other index returns Default alone, without a channel
        /// flag.
        /// </summary>
        private static CalnoRen.PotentionstatChannels PotentiostatChannelEnumFromIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return CalnoRen.PotentionstatChannels.Ch0;
                case 1:
                    return CalnoRen.PotentionstatChannels.Ch1;
                default:
                    return CalnoRen.PotentionstatChannels.Default;
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the current method is not MixedMode.
        /// </summary>
        private static void MixedModeRowsRecyclerAdapterOnStageRemoved(int stageIndex)
        {
            ((CalnoRen.Techniques.MixedMode)Method).RemoveStage(stageIndex);
        }

        /// <summary>
        /// Position 0 is the spinner's placeholder and is ignored. That guard also absorbs the
        /// second selection event raised by SetSelection(0) at the end.
        /// </summary>
        private static void AddStageSpinnerOnItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs itemSelectedEventArgs)
        {
            if (itemSelectedEventArgs.Position != 0)
            {
                ((CalnoRen.Techniques.MixedMode)Method).AddStage(
                    (CalnoRen.Techniques.MixedMode.EnumMixedModeStageType)itemSelectedEventArgs.Position - 1);

                // Must run before SetSelection(0), because it reads the sender's still-current
                // SelectedItemPosition to decide which stage rows to build.
                CreateMixedModeTechniqueRows(sender);

                ((Android.Widget.AdapterView)sender).SetSelection(0);
            }
        }

        /// <summary>
        /// Picks the builder from the sender's selected position: 1 Constant E, 2 Constant I, 3
        /// Sweep E, 4 Open Circuit. Any other position keeps the default-constructed StageItem.
        /// </summary>
        private static void CreateMixedModeTechniqueRows(object sender)
        {
            StageItem stageItem = new StageItem();

            if (((Android.Widget.AdapterView)sender).SelectedItemPosition == 1)
            {
                stageItem = AddStageConstantE();
            }
            else if (((Android.Widget.AdapterView)sender).SelectedItemPosition == 2)
            {
                stageItem = AddStageConstantI();
            }
            else if (((Android.Widget.AdapterView)sender).SelectedItemPosition == 3)
            {
                stageItem = AddStageSweepE();
            }
            else if (((Android.Widget.AdapterView)sender).SelectedItemPosition == 4)
            {
                stageItem = AddStageOpenCircuit();
            }

            // Only a stage item with at least one settings input is added, so an unmatched
            // position adds no row.
            if (stageItem.SettingsInputList.Count > 0)
            {
                MixedModeRowsRecyclerAdapter.AddItem(stageItem);
            }
        }

        /// <summary>
        /// The settings list and the row items hold the same five inputs in the same order, so row
        /// i shows settings input i. The other stage builders keep the same pairing.
        /// </summary>
        public static StageItem AddStageConstantE()
        {
            List<enumInput> constantEInputList = new List<enumInput>();
            constantEInputList.Add(enumInput.DcPotential);
            constantEInputList.Add(enumInput.RunTime);
            constantEInputList.Add(enumInput.LimitMinValue);
            constantEInputList.Add(enumInput.LimitMaxValue);
            constantEInputList.Add(enumInput.EdcVsPrevious);
            StageItem constantEStage = new StageItem(Activity, "Constant E", constantEInputList);

            constantEStage.StageInputRowItems.Add(new StageInputItem(enumInput.DcPotential));
            constantEStage.StageInputRowItems.Add(new StageInputItem(enumInput.RunTime));
            constantEStage.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMinValue));
            constantEStage.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMaxValue));
            constantEStage.StageInputRowItems.Add(new StageInputItem(enumInput.EdcVsPrevious));

            constantEStage.StageType = CalnoRen.Techniques.MixedMode.EnumMixedModeStageType.ConstantE;

            return constantEStage;
        }

        public static StageItem AddStageConstantI()
        {
            List<enumInput> constantIInputList = new List<enumInput>();
            constantIInputList.Add(enumInput.Current);
            constantIInputList.Add(enumInput.RunTime);
            constantIInputList.Add(enumInput.LimitMinValue);
            constantIInputList.Add(enumInput.LimitMaxValue);
            constantIInputList.Add(enumInput.IAppliedVsPrevious);
            StageItem constantIStage = new StageItem(Activity, "Constant I", constantIInputList);

            constantIStage.StageInputRowItems.Add(new StageInputItem(enumInput.Current));
            constantIStage.StageInputRowItems.Add(new StageInputItem(enumInput.RunTime));
            constantIStage.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMinValue));
            constantIStage.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMaxValue));
            constantIStage.StageInputRowItems.Add(new StageInputItem(enumInput.IAppliedVsPrevious));

            constantIStage.StageType = CalnoRen.Techniques.MixedMode.EnumMixedModeStageType.ConstantI;
            return constantIStage;
        }

        /// <summary>
        /// Sweep E is the only stage built here with six inputs and no versus-previous option.
        /// </summary>
        public static StageItem AddStageSweepE()
        {
            List<enumInput> sweepEInputList = new List<enumInput>();
            sweepEInputList.Add(enumInput.BeginPotential);
            sweepEInputList.Add(enumInput.EndPotential);
            sweepEInputList.Add(enumInput.StepPotential);
            sweepEInputList.Add(enumInput.Scanrate);
            sweepEInputList.Add(enumInput.LimitMinValue);
            sweepEInputList.Add(enumInput.LimitMaxValue);

            StageItem sweepEStage = new StageItem(Activity, "Sweep E", sweepEInputList);

            sweepEStage.StageInputRowItems.Add(new StageInputItem(enumInput.BeginPotential));
            sweepEStage.StageInputRowItems.Add(new StageInputItem(enumInput.EndPotential));
            sweepEStage.StageInputRowItems.Add(new StageInputItem(enumInput.StepPotential));
            sweepEStage.StageInputRowItems.Add(new StageInputItem(enumInput.Scanrate));
            sweepEStage.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMinValue));
            sweepEStage.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMaxValue));

            sweepEStage.StageType = CalnoRen.Techniques.MixedMode.EnumMixedModeStageType.SweepE;
            return sweepEStage;
        }

        /// <summary>
        /// Open Circuit has no potential or current input, only run time and the two limits.
        /// </summary>
        public static StageItem AddStageOpenCircuit()
        {
            List<enumInput> stageOpenCircuitList = new List<enumInput>();
            stageOpenCircuitList.Add(enumInput.RunTime);
            stageOpenCircuitList.Add(enumInput.LimitMinValue);
            stageOpenCircuitList.Add(enumInput.LimitMaxValue);

            StageItem stageOpenCircuit = new StageItem(Activity, "Open Circuit", stageOpenCircuitList);

            stageOpenCircuit.StageInputRowItems.Add(new StageInputItem(enumInput.RunTime));
            stageOpenCircuit.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMinValue));
            stageOpenCircuit.StageInputRowItems.Add(new StageInputItem(enumInput.LimitMaxValue));

            stageOpenCircuit.StageType = CalnoRen.Techniques.MixedMode.EnumMixedModeStageType.OpenCircuit;
            return stageOpenCircuit;
        }

        /// <summary>
        /// Returns descriptions in list order, so spinner position i refers back to
        /// supportedRanges[i]. An empty list gives an empty array, and a null list throws
        /// NullReferenceException.
        /// </summary>
        public static string[] GetSupportedRangeNames(System.Collections.Generic.List<CalnoRen.CurrentRange> supportedRanges)
        {
            string[] appliedRanges = new string[supportedRanges.Count];
            for (int i = 0; i < supportedRanges.Count; i++)
            {
                appliedRanges[i] = supportedRanges[i].Description;
            }
            return appliedRanges;
        }

        #region Builder-methods
        /// <summary>
        /// Walks only the direct children of the row layout, which must be a LinearLayout or the
        /// cast throws.
        /// </summary>
        private static void SetDefaultValue(Android.Views.View v, enumInput input)
        {
            Android.Widget.LinearLayout lte = (Android.Widget.LinearLayout)v;

            int childCount = (lte).ChildCount;

            for (int i = 0; i < childCount; i++)
            {
                Android.Views.View v2 = (lte).GetChildAt(i);

                if (v2 is Android.Widget.EditText)
                {
                    string defaultValue = InputFieldDic[input].DefaultValue;
                    // Assigning only when the text differs keeps unchanged fields from raising
                    // text-change events.
                    if (!((Android.Widget.EditText)v2).Text.Equals(defaultValue))
                    {
                        ((Android.Widget.EditText)v2).Text = defaultValue;
                    }
                }

                if (v2 is Android.Widget.CheckBox)
                {
                    // bool.Parse accepts only "True" or "False" in any letter case; any other
                    // default throws FormatException.
                    bool defaultValue = bool.Parse(InputFieldDic[input].DefaultValue);
                    if (!((Android.Widget.CheckBox)v2).Checked.Equals(defaultValue))
                    {
                        ((Android.Widget.CheckBox)v2).Checked = defaultValue;
                    }
                }

                // EditText and CheckBox both derive from TextView, so this check also covers them
                // after their defaults are set. Any child whose text is still empty, such as an
                // EditText with an empty default, hides the whole row.
                if (v2 is Android.Widget.TextView && string.IsNullOrEmpty(((Android.Widget.TextView)v2).Text))
                {
                    v.Visibility = Android.Views.ViewStates.Gone;
                }
            }
        }
        #endregion
        #region MultiStep
        /// <summary>
        /// Starts after the adapter's current count, so only missing levels are appended. With 2
        /// rows and nLevels 5, levels 3, 4 and 5 are added, and with nLevels 0 nothing is added.
        /// </summary>
        private static void CreateRowsMultiStepLevels(int nLevels, AppSession.TechniqueIds technique)
        {
            LevelItem levelItem = new LevelItem();

            for (int i = MultiStepRowsRecyclerAdapter.ItemCount + 1; i <= nLevels; i++)
            {
                levelItem = AddMultiStepLevel(i);

                if (levelItem.SettingsInputList.Count > 0)
                {
                    MultiStepRowsRecyclerAdapter.AddItem(levelItem);

                    // Visibility is reapplied after each add so that new rows follow the method's
                    // UseLimits, UseSelectiveRecord and UseTriggerOnStart flags like the existing
                    // ones.
                    MultiStepRowsRecyclerAdapter.ShowHideRows(enumInput.LimitMinValue, ((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).UseLimits);
                    MultiStepRowsRecyclerAdapter.ShowHideRows(enumInput.LimitMaxValue, ((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).UseLimits);
                    MultiStepRowsRecyclerAdapter.ShowHideRows(enumInput.RecordLevel, ((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).UseSelectiveRecord);
                    MultiStepRowsRecyclerAdapter.ShowHideRows(enumInput.UseTTLSignalOnStartLevel, ((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).UseTriggerOnStart);
                }
            }

            // Validation is skipped while the activity reports MethodLoading, so building rows for
            // a loaded method does not validate half-filled fields.
            if (!((MethodEditorActivity)Activity).MethodLoading)
            {
                ((MethodEditorActivity)Activity).ValidateMethod();
            }
        }

        private static LevelItem AddMultiStepLevel(int levelID)
        {
            LevelItem levelItem = new LevelItem();
            List<InputField> stageInputList = new List<InputField>();
            List<enumInput> inputList = new List<enumInput>();
            // Potentiometry level inputs are used for every method that is not
            // MultistepAmperometry.
            inputList.AddRange(!(AppSession.MethodForEditor is CalnoRen.Techniques.MultistepAmperometry) ? MultiStepPotentiometryLevelInputs : MultiStepAmperometryLevelInputs);

            InputField inputFieldELevels = null;
            InputField inputFieldILevels = null;
            InputField inputFieldTLevels = null;

            foreach (var item in inputList)
            {
                if (item == enumInput.E_levels)
                {
                    // The per-level fields are fresh copies of the dictionary definition, so
                    // replacing {0} in the label does not change the shared entry. For example, a
                    // label "X{0}" becomes "X3" for level 3.
                    InputField baseInputField = InputFieldDic[enumInput.E_levels];
                    inputFieldELevels = new InputField(baseInputField.Parameter, baseInputField.Label,
                              baseInputField.Unit, baseInputField.Min, baseInputField.Max, baseInputField.DefaultValue, baseInputField.DataType, baseInputField.ToolTip);
                    inputFieldELevels.Label = inputFieldELevels.Label.Replace("{0}", levelID.ToString(CultureInfo.InvariantCulture));
                    stageInputList.Add(inputFieldELevels);
                }
                else if (item == enumInput.i_levels)
                {
                    InputField baseInputField = InputFieldDic[enumInput.i_levels];
                    inputFieldILevels = new InputField(baseInputField.Parameter, baseInputField.Label,
                              baseInputField.Unit, baseInputField.Min, baseInputField.Max, baseInputField.DefaultValue, baseInputField.DataType, baseInputField.ToolTip);
                    inputFieldILevels.Label = inputFieldILevels.Label.Replace("{0}", levelID.ToString(CultureInfo.InvariantCulture));
                    stageInputList.Add(inputFieldILevels);
                }
                if (item == enumInput.t_levels)
                {
                    InputField baseInputField = InputFieldDic[enumInput.t_levels];
                    inputFieldTLevels = new InputField(baseInputField.Parameter, baseInputField.Label,
                              baseInputField.Unit, baseInputField.Min, baseInputField.Max, baseInputField.DefaultValue, baseInputField.DataType, baseInputField.ToolTip);
                    inputFieldTLevels.Label = inputFieldTLevels.Label.Replace("{0}", levelID.ToString(CultureInfo.InvariantCulture));
                    stageInputList.Add(inputFieldTLevels);
                }
            }
            // The shared limit, record and trigger fields are added once per level, after the
            // level's own fields, in the order of its row items.
            stageInputList.Add(InputFieldDic[enumInput.LimitMinValue]);
            // Unlike the per-level fields, the limit, record and trigger definitions are the same
            // dictionary instances in every level.
            stageInputList.Add(InputFieldDic[enumInput.LimitMaxValue]);
            stageInputList.Add(InputFieldDic[enumInput.RecordLevel]);

            // EmStatPico capabilities get no TTL trigger fields; the same check below keeps the
            // row items matching this list.
            if (!(AppSession.Capabilities is CalnoRen.Devices.EmStatPicoCapabilities))
            {
                stageInputList.Add(InputFieldDic[enumInput.UseTTLSignalOnStartLevel]);
                stageInputList.Add(InputFieldDic[enumInput.TriggerValueOnStart]);
            }

            levelItem = new LevelItem(Activity, string.Format("Level {0}", levelID), stageInputList);

            if (AppSession.MethodForEditor is CalnoRen.Techniques.MultistepAmperometry)
            { 
                levelItem.LevelInputRowItems.Add(new LevelInputItem(inputFieldELevels)); 
            }
            else
            { 
                levelItem.LevelInputRowItems.Add(new LevelInputItem(inputFieldILevels)); 
            }

            levelItem.LevelInputRowItems.Add(new LevelInputItem(inputFieldTLevels));
            levelItem.LevelInputRowItems.Add(new LevelInputItem(InputFieldDic[enumInput.LimitMinValue]));
            levelItem.LevelInputRowItems.Add(new LevelInputItem(InputFieldDic[enumInput.LimitMaxValue]));
            levelItem.LevelInputRowItems.Add(new LevelInputItem(InputFieldDic[enumInput.RecordLevel]));

            if (!(AppSession.Capabilities is CalnoRen.Devices.EmStatPicoCapabilities))
            {
                levelItem.LevelInputRowItems.Add(new LevelInputItem(InputFieldDic[enumInput.UseTTLSignalOnStartLevel]));
                levelItem.LevelInputRowItems.Add(new LevelInputItem(InputFieldDic[enumInput.TriggerValueOnStart]));
            }

            return levelItem;
        }

        private static void MultiStepLevelsInputOnTextChanged(object sender, Android.Text.TextChangedEventArgs textChangedEventArgs)
        {
            // Empty text clears every level row. The CreateRowsMultiStepLevels call with 0 adds
            // nothing and only validates.
            if (string.IsNullOrEmpty(textChangedEventArgs.Text.ToString()))
            {
                CreateRowsMultiStepLevels(0, (AppSession.TechniqueIds)AppSession.MethodEditorActivity.GetTechniqueIdFromMethod(AppSession.MethodForEditor));
                MultiStepRowsRecyclerAdapter.ClearItems();
            }
            else
            {
                int newLevelsCount;
                // The text is parsed with invariant culture. Text that does not parse leaves the
                // rows unchanged, but validation below still runs.
                bool parseSucceed = int.TryParse(textChangedEventArgs.Text.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out newLevelsCount);

                if (parseSucceed)
                {
                    //Clippen aan max aantal steps
                    newLevelsCount = newLevelsCount > int.Parse(InputFieldDic[enumInput.nSteps].Max) ? int.Parse(InputFieldDic[enumInput.nSteps].Max) : newLevelsCount;

                    // Compares with the method's nSteps, not with the adapter's row count. Larger
                    // counts append the missing rows through CreateRowsMultiStepLevels.
                    if (((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).nSteps < newLevelsCount)
                    {
                        CreateRowsMultiStepLevels(newLevelsCount, (AppSession.TechniqueIds)AppSession.MethodEditorActivity.GetTechniqueIdFromMethod(AppSession.MethodForEditor));
                    }
                    else if (((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).nSteps > newLevelsCount)
                    {
                        // Removes rows from the end down to the new count, so lower indices stay
                        // valid while removing. With nSteps 5 and a new count of 2, rows 4, 3 and
                        // 2 are removed.
                        for (int i = ((CalnoRen.Techniques.Multistep)AppSession.MethodForEditor).nSteps - 1; i >= newLevelsCount; i--)
                        {
                            MultiStepRowsRecyclerAdapter.RemoveItem(MultiStepRowsRecyclerAdapter.MultiStepLevelsList[i]);
                        }
                    }
                }
            }

            if (!((MethodEditorActivity)Activity).MethodLoading)
            {
                ((MethodEditorActivity)Activity).ValidateMethod();
            }
        }
        #endregion
        #region Potentiometry
        /// <summary>
        /// Checked shows every OCP row except max OCP time, stability criterion and Current, and
        /// leaves those three as they are. The first two are shown only through the versus
        /// checkbox.
        /// </summary>
        private static void OCPInputOnCheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            foreach (var input in OCPInputs)
            {
                if (checkedChangeEventArgs.IsChecked)
                {
                    if (input.Item1.Parameter != enumInput.OCPMaxOCPTime &&
                        input.Item1.Parameter != enumInput.OCPStabilityCriterion &&
                        input.Item1.Parameter != enumInput.Current)
                    {
                        input.Item2.Visibility = Android.Views.ViewStates.Visible;
                    }
                }
                else
                {
                    // Unchecking clears VersusOCP and restores the time and criterion defaults, so
                    // hidden rows do not keep stale values.
                    if (input.Item1.Parameter == enumInput.VersusOCP)
                    {
                        ((Android.Widget.CheckBox)input.Item3).Checked = false;
                    }
                    else if (input.Item1.Parameter == enumInput.OCPMaxOCPTime ||
                             input.Item1.Parameter == enumInput.OCPStabilityCriterion)
                    {
                        ((Android.Widget.EditText)input.Item3).Text = input.Item1.DefaultValue;
                    }

                    // When unchecked, Current is the only OCP row left visible; every other OCP
                    // row is hidden.
                    if (input.Item1.Parameter == enumInput.Current)
                    {
                        input.Item2.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else
                    {
                        input.Item2.Visibility = Android.Views.ViewStates.Gone;
                    }
                }
            }

            if (!(Activity as MethodEditorActivity).MethodLoading)
            {
                (Activity as MethodEditorActivity).ValidateMethod();
            }
        }

        private static void OCPVersusInputOnCheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // Reads the state from the VersusOCP checkbox stored in OCPInputs rather than from the
            // event args. When no VersusOCP entry exists, this counts as unchecked and the two
            // rows are hidden.
            if (OCPInputs.Any(a => a.Item1.Parameter == enumInput.VersusOCP && ((Android.Widget.CheckBox)a.Item3).Checked))
            {
                OCPInputs.ForEach(a =>
                {
                    if (a.Item1.Parameter == enumInput.OCPMaxOCPTime || a.Item1.Parameter == enumInput.OCPStabilityCriterion)
                    {
                        a.Item2.Visibility = Android.Views.ViewStates.Visible;
                    }
                });
            }
            else
            {
                OCPInputs.ForEach(a =>
                {
                    if (a.Item1.Parameter == enumInput.OCPMaxOCPTime || a.Item1.Parameter == enumInput.OCPStabilityCriterion)
                    {
                        a.Item2.Visibility = Android.Views.ViewStates.Gone;
                    }
                });
            }

            if (!(Activity as MethodEditorActivity).MethodLoading)
            {
                (Activity as MethodEditorActivity).ValidateMethod();
            }
        }

        public static void MethodToScreen(CalnoRen.Method method, Android.Widget.LinearLayout techniqueLayout, Android.Widget.LinearLayout pretreatmentLayout, AppSession.TechniqueIds technique)
        {
            // The same CopyData routine is called with Direction.ToScreen to load the method's
            // values into the technique and pretreatment layouts.
            CopyData(method, techniqueLayout, pretreatmentLayout, technique, Direction.ToScreen);
        }
        #endregion
    }
}
