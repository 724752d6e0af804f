/*
 * Reads a method's saved settings from text made of key/value lines and copies each recognized
 * value into the method's properties, ranging objects and sub-objects, then builds the measurement
 * objects that receive data for the method. Deserialize reads every line once, splits it with
 * ValueTextHelper.SplitKeyValue and dispatches on the key. It then passes the same whole text to
 * DeSerializeTechniqueSpecific for a second pass over the limit settings. Local flags carried
 * across lines let an explicitly stored ranging logarithm win over one derived from a range
 * factor, whatever the key order. The two receive methods are thin factories around
 * GenericCommMeasurement.
 */
using System;
using System.IO;
using CalnoRen.Comm;

namespace CalnoRen;

/// <summary>
/// Method base class
/// </summary>
public abstract partial class Method : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Parse method contents and set method properties
    /// </summary>
    public virtual void Deserialize(string contents)
    {
        // name and val are passed by ref to SplitKeyValue on every line, so they are declared once
        // outside the loop and hold whatever that call last left in them.
        string line, name = string.Empty, val = string.Empty;
        // The reader walks the whole text; the same string is read again from its start by
        // DeSerializeTechniqueSpecific at the end.
        StringReader sr = new StringReader(contents);
        // Each flag records that an explicit logarithm for one current-ranging bound (minimum,
        // maximum, start) was already read. A later matching range key then keeps that logarithm
        // instead of deriving a new one from the range factor.
        bool minRangingSet = false;
        bool maxRangingSet = false;
        bool startRangingSet = false;

        // The same three flags, for bipotentiostat current ranging; they are set in the
        // string-table branch of default and read by iSMP_value, iSMP_level and iForM_level.
        bool bipotMinRangingSet = false;
        bool bipotMaxRangingSet = false;
        bool bipotStartRangingSet = false;

        // The same three flags, for potential ranging; here the explicit log keys are plain string
        // cases rather than string table lookups.
        bool startPotRangingSet = false;
        bool minPotRangingSet = false;
        bool maxPotRangingSet = false;

        // Peek returns -1 only at the end of the text, so this reads every remaining line,
        // including blank ones.
        while (sr.Peek() > -1)
        {
            line = sr.ReadLine();
            // Only the header line itself is skipped; lines after it still go through the switch
            // below, and DeSerializeTechniqueSpecific reads them again.
            if (line == null || line.StartsWith("Technique specific settings:"))
                continue;
            ValueTextHelper.SplitKeyValue(line, ref name, ref val);

            // Keys are compared exactly and case-sensitively. A key that matches no case and none
            // of the lookups in default is ignored. For plain assignments a repeated key leaves
            // its last value, while Notes and Overrides accumulate.
            switch (name)
            {
                case "OC_level": //minimum current range to be used
                    // The value is parsed as a signed byte and turned into a current range by
                    // CurrentRange.FromCRByte.
                    Ranging.SetMinimumRange(CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val)));
                    // Derives the minimum log from the range factor unless an explicit log was
                    // read earlier; for example, a factor of 0.001 gives -3. If the flag is set,
                    // the stored log is written back unchanged. An explicit log read later
                    // overwrites this one anyway, so the explicit value wins in either order.
                    Ranging.SetMinimumLog(!minRangingSet ? (float)Math.Log10(Ranging.MinimumCurrentRange.Factor) : Ranging.GetMinimumLog());
                    break;
                case "OC_value": //maximum current range to be used
                    Ranging.SetMaximumRange(CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val)));
                    Ranging.SetMaximumLog(!maxRangingSet ? (float)Math.Log10(Ranging.MaximumCurrentRange.Factor) : Ranging.GetMaximumLog());
                    // A new PolyEmStatMethodEx is built each time this key is seen, replacing the
                    // previous one. PolyEmStat settings parsed before this line went to the
                    // replaced object, so the order of keys in the contents matters.
                    PolyEmStat = new PolyEmStatMethodEx(this);
                    break;
                case "EA_level":
                    // The start range goes through ApplyCurrentRange rather than a setter; the
                    // start log then follows the same explicit-log-wins rule as the minimum and
                    // maximum.
                    Ranging.ApplyCurrentRange(CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val)));
                    Ranging.SetStartLog(!startRangingSet ? (float)Math.Log10(Ranging.StartCurrentRange.Factor) : Ranging.GetStartLog());
                    break;
                case "pot_Start_Level":
                    // Explicit potential start log; the flag tells a later pot_Start_Value to keep
                    // it rather than derive one.
                    RangingPotential.SetStartLog(ValueTextHelper.ParseFloat(val));
                    startPotRangingSet = true;
                    break;
                case "pot_Start_Value":
                    // The integer is cast straight to the PotentialRanges enum; no range check is
                    // done here.
                    RangingPotential.SetStartRange(new PotentialRange((PotentialRanges)ValueTextHelper.ParseInt(val)));
                    // Same rule as for current ranging: the log is derived from the new range's
                    // factor only when no explicit start log came first.
                    RangingPotential.SetStartLog(!startPotRangingSet ? (float)Math.Log10(RangingPotential.StartPotentialRange.Factor) : RangingPotential.GetStartLog());
                    break;
                case "pot_MinimumLevel":
                    RangingPotential.SetMinimumLog(ValueTextHelper.ParseFloat(val));
                    minPotRangingSet = true;
                    break;
                case "pot_MinimumValue":
                    RangingPotential.SetMinimumRange(new PotentialRange((PotentialRanges)ValueTextHelper.ParseInt(val)));
                    RangingPotential.SetMinimumLog(!minPotRangingSet ? (float)Math.Log10(RangingPotential.MinimumPotentialRange.Factor) : RangingPotential.GetMinimumLog());
                    break;
                case "pot_Max_Level":
                    RangingPotential.SetMaximumLog(ValueTextHelper.ParseFloat(val));
                    maxPotRangingSet = true;
                    break;
                case "pot_Max_Value":
                    RangingPotential.SetMaximumRange(new PotentialRange((PotentialRanges)ValueTextHelper.ParseInt(val)));
                    RangingPotential.SetMaximumLog(!maxPotRangingSet ? (float)Math.Log10(RangingPotential.MaximumPotentialRange.Factor) : RangingPotential.GetMaximumLog());
                    break;
                case "extra_ValueMsk":
                    // Older mask format, translated through MapExtraValueMask. extra_ValueMsk2
                    // below holds the mask directly, and whichever of the two keys comes last sets
                    // ExtraValueMsk.
                    ExtraValueMsk = ValueTextHelper.MapExtraValueMask((EnumExtraValueOld)ValueTextHelper.ParseInt(val));
                    break;
                case "extra_ValueMsk2":
                    ExtraValueMsk = (ExtraValueMask)ValueTextHelper.ParseInt(val);
                    break;
                case "SE2vsWEx":
                    SE2vsXChannel = (SE2vsXChannels)ValueTextHelper.ParseInt(val);
                    break;
                case "UseStirrer":
                    UseStirrer = ValueTextHelper.ParseBool(val);
                    break;
                case "iSMP_level":
                    // Under this key the maximum bipot range is set, and under iSMP_value the
                    // minimum, each with its own log flag.
                    BipotRanging.SetMaximumRange(CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val)));
                    BipotRanging.SetMaximumLog(!bipotMaxRangingSet ? (float)Math.Log10(BipotRanging.MaximumCurrentRange.Factor) : BipotRanging.GetMaximumLog());
                    break;
                case "iSMP_value":
                    BipotRanging.SetMinimumRange(CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val)));
                    BipotRanging.SetMinimumLog(!bipotMinRangingSet ? (float)Math.Log10(BipotRanging.MinimumCurrentRange.Factor) : BipotRanging.GetMinimumLog());
                    break;
                case "iForM_level":
                    BipotRanging.ApplyCurrentRange(CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val)));
                    BipotRanging.SetStartLog(!bipotStartRangingSet ? (float)Math.Log10(BipotRanging.StartCurrentRange.Factor) : BipotRanging.GetStartLog());
                    // Keeps a separate copy of the applied bipot start range, parsed again from
                    // the same value text.
                    bipotCurrentRange = CurrentRange.FromCRByte(ValueTextHelper.ParseSByte(val));
                    break;
                case "WE_WE_ConstPot":
                    BiPotPotential = ValueTextHelper.ParseFloat(val);
                    break;
                case "iSMP_Ranging":
                    EMode = (PolyEmStatMethodEx.enumEMode)ValueTextHelper.ParseInt(val);
                    break;
                case "IS_mainWE":
                    IsMainWE = ValueTextHelper.ParseBool(val);
                    break;
                case "Mux_Method":
                    MuxMethod = (MuxMethod)ValueTextHelper.ParseInt(val);
                    break;
                case "muxset":
                    // The multiplexer settings object parses its own string format from the raw
                    // value.
                    MuxSett.ParseString(val);
                    break;
                case "MuxNoTimeResetForNextChannel":
                    MuxNoTimeResetForNextChannel = ValueTextHelper.ParseBool(val);
                    break;
                case "View_Bottom":
                    ViewBottom = ValueTextHelper.ParseFloat(val);
                    break;
                case "View_Left":
                    ViewLeft = ValueTextHelper.ParseFloat(val);
                    break;
                case "View_Right":
                    ViewRight = ValueTextHelper.ParseFloat(val);
                    break;
                case "View_Top":
                    ViewTop = ValueTextHelper.ParseFloat(val);
                    break;
                case "area":
                    Area = ValueTextHelper.ParseFloat(val);
                    break;
                case "density":
                    Density = ValueTextHelper.ParseFloat(val);
                    break;
                case "Ba":
                    AnodicSlope = ValueTextHelper.ParseFloat(val);
                    break;
                case "Bc":
                    CathodicSlope = ValueTextHelper.ParseFloat(val);
                    break;
                case "Weight":
                    Weight = ValueTextHelper.ParseFloat(val);
                    break;
                case "mode":
                    OCPmode = ValueTextHelper.ParseInt(val);
                    break;
                // Matches only a key with a leading and a trailing space, exactly as written.
                case " stability ":
                    OCPStabilityCriterion = ValueTextHelper.ParseFloat(val);
                    break;
                case "MaxOCPtime":
                    OCPMaxOCPTime = ValueTextHelper.ParseFloat(val);
                    break;
                case "conc_unit":
                    // The unit is built from the raw value text rather than a parsed number.
                    ConcentrationUnit = new CalnoRen.Units.FixedUnit(val);
                    break;
                case "ReferenceElectrodeName":
                    // Stored verbatim, without parsing.
                    ReferenceElectrodeName = val;
                    break;
                case "ReferenceElectrodeOffset":
                    ReferenceElectrodeOffset = ValueTextHelper.ParseFloat(val);
                    break;
                case "BipotModePS":
                    BipotModePS = (EnumCalnoRenBipotMode)ValueTextHelper.ParseInt(val);
                    break;
                case "DefaultXArrayTypeBipotPotential":
                    DefaultXArrayTypeBipotPotential = (Data.DataArrayType)ValueTextHelper.ParseInt(val);
                    break;
                case "UseIRDropComp":
                    UseIRDropComp = ValueTextHelper.ParseBool(val);
                    break;
                case "IRDropCompRes":
                    IRDropCompRes = ValueTextHelper.ParseFloat(val);
                    break;
                case "Save_On_Device":
                    SaveOnDevice = ValueTextHelper.ParseBool(val);
                    break;
                case "UseAlternativeSignalTrain":
                    UseAlternativeSignalTrain = ValueTextHelper.ParseBool(val);
                    break;
                case "PGStatMode":
                    PGStatMode = (MethodScript.PGStatModes)ValueTextHelper.ParseInt(val);
                    break;
                case "OverridePGStatMode":
                    OverridePGStatMode = ValueTextHelper.ParseBool(val);
                    break;
                case "SelectedPotentiostatChannel":
                    SelectedPotentiostatChannel = (PotentionstatChannels)ValueTextHelper.ParseInt(val);
                    break;
                case "AllowOverridePotentiostatAndCellInformation":
                    // This key sets OverridePotentialRange, not a property of its own name.
                    OverridePotentialRange = ValueTextHelper.ParseBool(val);
                    break;
                case "OverridePotentialRangeMin":
                    OverridePotentialRangeMin = ValueTextHelper.ParseFloat(val);
                    break;
                case "OverridePotentialRangeMax":
                    OverridePotentialRangeMax = ValueTextHelper.ParseFloat(val);
                    break;
                case "OverrideBandwidth":
                    OverrideBandwidth = ValueTextHelper.ParseBool(val);
                    break;
                case "OverrideBandwidth_Bandwidth":
                    Bandwidth = ValueTextHelper.ParseFloat(val);
                    break;
                case "pre_limit_check_max_value":
                    UsePretLimitMaxValue = ValueTextHelper.ParseBool(val);
                    break;
                case "pre_limit_check_max":
                    PretLimitMaxValue = ValueTextHelper.ParseFloat(val);
                    break;
                case "pre_limit_check_min_value":
                    UsePretLimitMinValue = ValueTextHelper.ParseBool(val);
                    break;
                case "pre_limit_check_min":
                    PretLimitMinValue = ValueTextHelper.ParseFloat(val);
                    break;
                case "Trigger_Value_OnEquil":
                    TriggerValueOnEquil = ValueTextHelper.ParseInt(val);
                    break;
                case "Trigger_Value_OnStart":
                    TriggerValueOnStart = ValueTextHelper.ParseInt(val);
                    break;
                case "Trigger_Value_OnFinish":
                    TriggerValueOnFinish = ValueTextHelper.ParseInt(val);
                    break;
                case "Trigger_Value_OnDelay":
                    TriggerValueOnDelay = ValueTextHelper.ParseInt(val);
                    break;
                case "Trigger_Value_Delay_Period":
                    TriggerDelayPeriod = ValueTextHelper.ParseFloat(val);
                    break;
                case "UseTrigger_OnEquil":
                    UseTriggerOnEquil = ValueTextHelper.ParseBool(val);
                    break;
                case "UseTrigger_OnStart":
                    UseTriggerOnStart = ValueTextHelper.ParseBool(val);
                    break;
                case "UseTrigger_OnFinish":
                    UseTriggerOnFinish = ValueTextHelper.ParseBool(val);
                    break;
                case "UseTrigger_OnDelay":
                    UseTriggerOnDelay = ValueTextHelper.ParseBool(val);
                    break;
                default:
                    // Remaining keys are compared one by one against strings fetched from
                    // StringTable. A switch needs constant labels, so these lookups form an
                    // if-chain instead. The first three handle notes: one appends the raw value,
                    // one appends it on a new line when Notes already has text, and one replaces
                    // Notes with the value converted to rich text.
                    if (name == StringTable.Get(-932544695))
                        Notes += val;
                    else if (name == StringTable.Get(-932544646))
                        Notes = Notes + (Notes != string.Empty ? Environment.NewLine + val : val);
                    else if (name == StringTable.Get(-932544274))
                        Notes = RichTextConversions.ConvertLoadedStringToRichText(val);
                    else if (name == StringTable.Get(-932544379))
                        ConditioningPotential = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932544330))
                        ConditioningTime = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932544349))
                        DepositionPotential = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542625))
                        DepositionTime = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542645))
                        EquilibrationTime = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542651))
                        StandbyPotential = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542602))
                        StandbyTime = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542621))
                        CellOnAfterMeasurement = ValueTextHelper.ParseBool(val);
                    else if (name == StringTable.Get(-932542546))
                        MinPeakHeight = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542896))
                        MinPeakWidth = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542907))
                        PeakOverlap = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542872))
                        PeakWindow = ValueTextHelper.ParseFloat(val);
                    else if (name == StringTable.Get(-932542946))
                        SmoothLevel = ValueTextHelper.ParseInt(val);
                    else if (name == StringTable.Get(-932542922))
                    {
                        // Explicit current-ranging minimum log; the flag makes a later OC_level
                        // line keep this value.
                        Ranging.SetMinimumLog(ValueTextHelper.ParseFloat(val));
                        minRangingSet = true;
                    }
                    else if (name == StringTable.Get(-932542939))
                    {
                        // Explicit maximum log; a later OC_value line keeps it because of the
                        // flag.
                        Ranging.SetMaximumLog(ValueTextHelper.ParseFloat(val));
                        maxRangingSet = true;
                    }
                    else if (name == StringTable.Get(-932542776))
                    {
                        // Explicit start log; a later EA_level line keeps it because of the flag.
                        Ranging.SetStartLog(ValueTextHelper.ParseFloat(val));
                        startRangingSet = true;
                    }
                    else if (name == StringTable.Get(-932545539))
                    {
                        // Bipot start log, honoured by a later iForM_level line.
                        BipotRanging.SetStartLog(ValueTextHelper.ParseFloat(val));
                        bipotStartRangingSet = true;
                    }
                    else if (name == StringTable.Get(-932545745))
                    {
                        // Bipot minimum log, honoured by a later iSMP_value line.
                        BipotRanging.SetMinimumLog(ValueTextHelper.ParseFloat(val));
                        bipotMinRangingSet = true;
                    }
                    else if (name == StringTable.Get(-932545580))
                    {
                        // Bipot maximum log, honoured by a later iSMP_level line.
                        BipotRanging.SetMaximumLog(ValueTextHelper.ParseFloat(val));
                        bipotMaxRangingSet = true;
                    }
                    else if (name == StringTable.Get(-932543047))
                        ValueTextHelper.SetMuxChannelMask(this, val);
                    else if (name == StringTable.Get(-932544659) || name == StringTable.Get(-932544738) || name == StringTable.Get(-932544754))
                        PolyEmStat.ParseSettings(val, name);
                    else if (name == StringTable.Get(-932546367))
                        Overrides += val.Replace('>', '=');
                    // Also reached for unmatched keys, which store nothing. Overrides, matched
                    // just above, is appended to rather than replaced, with each '>' in the value
                    // turned into '='.
                    break;
            }
        }
        // Runs after all common keys are set, over the whole text again. It is virtual, so a
        // derived method can parse its own keys here.
        DeSerializeTechniqueSpecific(contents);
    }

    /// <summary>
    /// Deserialize technique specific settings from string.
    /// </summary>
    public virtual void DeSerializeTechniqueSpecific(string contents)
    {
        // The parsing state here is fresh and independent of Deserialize's locals.
        string name = string.Empty, val = string.Empty;
        // A new reader is needed because Deserialize's reader is already at the end of the text.
        StringReader sr = new StringReader(contents);
        while (sr.Peek() > -1)
        {
            // There is no header skip here; every line, including the header, goes through the
            // switch, and non-matching keys fall out.
            string line = sr.ReadLine();
            ValueTextHelper.SplitKeyValue(line, ref name, ref val);
            // Only four limit keys are handled; all others are ignored, and a repeated key leaves
            // its last value.
            switch (name)
            {
                case "Limit_Check_Max_Value":
                    UseLimitMaxValue = ValueTextHelper.ParseBool(val);
                    break;
                case "Limit_Check_Max":
                    LimitMaxValue = ValueTextHelper.ParseFloat(val);
                    break;
                case "Limit_Check_Min_Value":
                    UseLimitMinValue = ValueTextHelper.ParseBool(val);
                    break;
                case "Limit_Check_Min":
                    LimitMinValue = ValueTextHelper.ParseFloat(val);
                    break;
            }
        }
    }

    /// <summary>
    /// Creates a measurement object that can receive, store and send measurement data.
    /// </summary>
    /// <param name="c">Client connection for this measurement</param>
    /// <param name="muxChannel">Multiplexer channel that must be used for this measurement</param>
    /// <param name="measType">Measurement type</param>
    /// <param name="measBuff">Shared buffer to communicate data inbetween different measurements</param>
    public virtual ActiveMeasurement ReceiveMeasurement(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
    {
        // Synchronous factory; it is virtual, so a derived method can return another
        // ActiveMeasurement type. The shared buffer defaults to null when no data is exchanged
        // between measurements.
        ActiveMeasurement meas = new GenericCommMeasurement(c, this, muxChannel, measType, measBuff);
        return meas;
    }

    /// <summary>
    /// Asynchronously creates a measurement object that can receive, store and send measurement data.
    /// </summary>
    /// <param name="c">Client connection for this measurement</param>
    /// <param name="muxChannel">Multiplexer channel that must be used for this measurement</param>
    /// <param name="measType">Measurement type</param>
    /// <param name="measBuff">Shared buffer to communicate data inbetween different measurements</param>
    public virtual async System.Threading.Tasks.Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
    {
        // ConfigureAwait(false) lets the continuation run without the caller's synchronization
        // context. The taskBarrier, present only on this async path, is passed through to
        // CreateAsync unchanged.
        ActiveMeasurement meas = await GenericCommMeasurement.CreateAsync(c, this, muxChannel, measType, measBuff, taskBarrier).ConfigureAwait(false);
        return meas;
    }
}
