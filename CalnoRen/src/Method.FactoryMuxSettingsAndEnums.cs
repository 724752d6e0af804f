/*
 * Creates concrete measurement techniques and supplies shared behavior for the abstract Method
 * base class. FromMethodID and FromTechniqueNumber turn a string identifier or a numeric technique
 * ID into a new subclass instance. CopyMethod calls FromMethodID when it has to create its
 * destination, then moves the settings across through the serialization text. Property setters go
 * through SetField, which raises change notification only when a value really changes, using the
 * property name resolved from a lambda. The nested MuxSettings class holds multiplexer options,
 * round-trips them through a pipe-separated string and packs them into one of two bit layouts.
 * StartMeasurementAsync hands the configured method to a communication measurement object and
 * returns that object once its run task finishes.
 */
namespace CalnoRen
{
    using CalnoRen;
    using CalnoRen.Comm;
    using CalnoRen.Devices;
    using CalnoRen.Plottables;
    using CalnoRen.Techniques;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;


    public abstract partial class Method : INotifyPropertyChanged
    {

        #region Static Method
        /// <summary>
        /// Each call returns a fresh default instance. The literal cases compare against each
        /// technique's MethodID constant with ordinal, case-sensitive string equality. An ID that
        /// differs only in case therefore falls through to the hash lookup and, unless its hash
        /// matches, to the exception.
        /// </summary>
        public static Method FromMethodID(string methodID)
        {
            switch(methodID)
            {
                case CalnoRen.Techniques.LinearSweep.MethodID:
                    return new CalnoRen.Techniques.LinearSweep();
                case CalnoRen.Techniques.DifferentialPulse.MethodID:
                    return new CalnoRen.Techniques.DifferentialPulse();
                case CalnoRen.Techniques.SquareWave.MethodID:
                    return new CalnoRen.Techniques.SquareWave();
                case CalnoRen.Techniques.NormalPulse.MethodID:
                    return new CalnoRen.Techniques.NormalPulse();
                case CalnoRen.Techniques.ACVoltammetry.MethodID:
                    return new CalnoRen.Techniques.ACVoltammetry();
                case CalnoRen.Techniques.CyclicVoltammetry.MethodID:
                    return new CalnoRen.Techniques.CyclicVoltammetry();
                case CalnoRen.Techniques.ChronoPotStripping.MethodID:
                    return new CalnoRen.Techniques.ChronoPotStripping();
                case CalnoRen.Techniques.AmperometricDetection.MethodID:
                    return new CalnoRen.Techniques.AmperometricDetection();
                case CalnoRen.Techniques.PulsedAmpDetection.MethodID:
                    return new CalnoRen.Techniques.PulsedAmpDetection();
                case CalnoRen.Techniques.FastAmperometry.MethodID:
                    return new CalnoRen.Techniques.FastAmperometry();
                case CalnoRen.Techniques.Potentiometry.MethodID:
                    return new CalnoRen.Techniques.Potentiometry();
                case CalnoRen.Techniques.OpenCircuitPotentiometry.MethodID:
                    return new CalnoRen.Techniques.OpenCircuitPotentiometry();
                case CalnoRen.Techniques.MultiplePulseAmperometry.MethodID:
                    return new CalnoRen.Techniques.MultiplePulseAmperometry();
                case CalnoRen.Techniques.MultistepAmperometry.MethodID:
                    return new CalnoRen.Techniques.MultistepAmperometry();
                case CalnoRen.Techniques.MultistepPotentiometry.MethodID:
                    return new CalnoRen.Techniques.MultistepPotentiometry();
                case CalnoRen.Techniques.ImpedimetricMethod.MethodID:
                    return new CalnoRen.Techniques.ImpedimetricMethod();
                case CalnoRen.Techniques.ImpedimetricGstatMethod.MethodID:
                    return new CalnoRen.Techniques.ImpedimetricGstatMethod();
                case CalnoRen.Techniques.MixedMode.MethodID:
                    return new CalnoRen.Techniques.MixedMode();
                case CalnoRen.Techniques.LinearSweepPotentiometry.MethodID:
                    return new CalnoRen.Techniques.LinearSweepPotentiometry();
                case CalnoRen.Techniques.Chronocoulometry.MethodID:
                    return new CalnoRen.Techniques.Chronocoulometry();
                case CalnoRen.Techniques.MethodScriptSandbox.MethodID:
                    return new CalnoRen.Techniques.MethodScriptSandbox();
                case CalnoRen.Core.Techniques.FastImpedance.MethodID:
                    return new CalnoRen.Core.Techniques.FastImpedance();
                case CalnoRen.Core.Techniques.FastImpedanceGstat.MethodID:
                    return new CalnoRen.Core.Techniques.FastImpedanceGstat();
                case CalnoRen.CorrosionTechniques.CorrosionPotential.MethodID:
                    return new CalnoRen.CorrosionTechniques.CorrosionPotential();
                case CalnoRen.CorrosionTechniques.CyclicPolarization.MethodID:
                    return new CalnoRen.CorrosionTechniques.CyclicPolarization();
                case CalnoRen.CorrosionTechniques.Galvanostatic.MethodID:
                    return new CalnoRen.CorrosionTechniques.Galvanostatic();
                case CalnoRen.CorrosionTechniques.LinearPolarization.MethodID:
                    return new CalnoRen.CorrosionTechniques.LinearPolarization();
                case CalnoRen.CorrosionTechniques.Potentiostatic.MethodID:
                    return new CalnoRen.CorrosionTechniques.Potentiostatic();
                default:
                    // Identifiers without a literal case are matched by their FNV-1a hash, so
                    // these three are recognized only through ComputeMethodIdHash. Changing that
                    // hash changes which strings reach them. A null ID also lands here and ends in
                    // the exception below. Matching is case-sensitive.
                    switch (ComputeMethodIdHash(methodID))
                    {
                        case 3237884008u:
                            return new CalnoRen.Techniques.FastCyclicVoltammetry();
                        case 2588778656u:
                            return new CalnoRen.Techniques.ImpedimetricIterationMethod();
                        case 2611268399u:
                            return new CalnoRen.Techniques.ImpedimetricGstatIterationMethod();
                    }
                    // The base Exception type is thrown, so callers that catch by type must catch
                    // Exception itself. The message carries the unmatched ID, and that part is
                    // empty when the ID is null.
                    throw new Exception("Method ID unknown: " + methodID);
            }
        }

        /// <summary>FNV-1a hash of a method identifier.</summary>
        private static uint ComputeMethodIdHash(string methodID)
        {
            // A null ID keeps the hash at zero, while an empty string returns the untouched offset
            // basis, so these two inputs never produce the same value.
            uint hash = 0;
            if (methodID != null)
            {
                // This is the standard 32-bit FNV-1a offset basis. Each UTF-16 char is mixed in
                // whole rather than byte by byte, so non-ASCII IDs hash differently than a
                // byte-wise FNV-1a over UTF-8 would.
                hash = 2166136261u;
                foreach (char ch in methodID)
                {
                    // The char is XORed in first and the result is then multiplied by the FNV
                    // prime. In an unchecked context the product wraps modulo 2^32, so long IDs do
                    // not throw.
                    hash = (ch ^ hash) * 16777619u;
                }
            }
            return hash;
        }

        /// <summary>
        /// Accepts the numeric IDs listed in TechniqueIds, each creating the matching technique.
        /// The value 16 and anything outside 0 to 19 throw. Techniques reachable only by string ID,
        /// such as the corrosion and fast impedance ones, have no number here.
        /// </summary>
        public static Method FromTechniqueNumber(int i)
        {
            switch (i)
            {
                case 0:
                    return new CalnoRen.Techniques.LinearSweep();
                case 1:
                    return new CalnoRen.Techniques.DifferentialPulse();
                case 2:
                    return new CalnoRen.Techniques.SquareWave();
                case 3:
                    return new CalnoRen.Techniques.NormalPulse();
                case 4:
                    return new CalnoRen.Techniques.ACVoltammetry();
                case 5:
                    return new CalnoRen.Techniques.CyclicVoltammetry();
                case 6:
                    return new CalnoRen.Techniques.ChronoPotStripping();
                case 7:
                    return new CalnoRen.Techniques.AmperometricDetection();
                case 8:
                    return new CalnoRen.Techniques.PulsedAmpDetection();
                case 9:
                    return new CalnoRen.Techniques.FastAmperometry();
                case 10:
                    return new CalnoRen.Techniques.Potentiometry();
                case 11:
                    return new CalnoRen.Techniques.MultiplePulseAmperometry();
                case 12:
                    return new CalnoRen.Techniques.MultistepAmperometry();
                case 13:
                    return new CalnoRen.Techniques.MultistepPotentiometry();
                case 14:
                    return new CalnoRen.Techniques.ImpedimetricMethod();
                case 15:
                    return new CalnoRen.Techniques.MixedMode();
                case 17:
                    return new CalnoRen.Techniques.LinearSweepPotentiometry();
                case 18:
                    return new CalnoRen.Techniques.ImpedimetricGstatMethod();
                case 19:
                    return new CalnoRen.Techniques.MethodScriptSandbox();

                default:
                    throw new Exception("Technique ID unknown: " + i.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Expects a lambda such as () =&gt; SomeProperty and passes the member name taken from its
        /// body to the string-based overload. Renaming the property therefore renames the
        /// notification with it. A body that is not a member access, such as a method call, is
        /// rejected with ArgumentException.
        /// </summary>
        protected internal virtual void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> selectorExpression)
        {
            if (selectorExpression == null)
            {
                throw new ArgumentNullException(nameof(selectorExpression));
            }
            if (!(selectorExpression.Body is System.Linq.Expressions.MemberExpression body))
            {
                throw new ArgumentException("The body must be a memberExpression");
            }
            OnPropertyChanged(body.Member.Name);
        }

        /// <summary>
        /// Uses the default equality comparer for T, so for reference types without value equality
        /// only a different instance counts as a change. The field is assigned before the event is
        /// raised, so handlers that read the property see the new value. An equal value leaves the
        /// field alone and raises nothing.
        /// </summary>
        protected void SetField<T>(ref T field, T value, System.Linq.Expressions.Expression<Func<T>> selectorExpression)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) { return; }
            field = value;
            OnPropertyChanged(selectorExpression);
        }

        /// <summary>
        /// Copies a method to another. The destination needs to be of the same type.
        /// </summary>
        /// <param name="mSource">Source method to copy to mDestination.</param>
        /// <param name="mDestination">Destinaion method to copy mSource to.</param>
        /// <remarks>
        /// <para>Current technique must be configured before calling.</para>
        /// <para>The ranging range are not copied using serialization, so those are re-assigned separately.</para>
        /// <para><paramref name="mDestination"/> will be a new instance if it is null </para>
        /// <para>deserialization errors are ignored</para>
        /// </remarks>
        public static void CopyMethod(Method mSource, ref Method mDestination)
        {
            // The whole source configuration is captured as text first, so the destination is
            // filled from a snapshot of the source rather than property by property.
            System.IO.StringWriter writer = new System.IO.StringWriter();

            //store
            mSource.Serialize(writer);

            // A destination created here comes from the source's method ID, so the source must be
            // a technique that FromMethodID recognizes. Otherwise the exception thrown there
            // aborts the copy.
            if (mDestination == null)
            {
                //if destination is null we do not have the technique active and need to create a new instance
                mDestination = Method.FromMethodID(mSource.GetMethodID());
            }

            //store ranging information
            List<CurrentRange> cr = new List<CurrentRange>();
            // Each current range is rebuilt from its CR byte into a new object, and the
            // destination receives a new list. Adding or removing entries in the destination's
            // list does not change the source's list.
            foreach (CurrentRange range in mSource.Ranging.SupportedCurrentRanges)
            {
                cr.Add(new CurrentRange(CurrentRange.GetCRfromCRByte(range.CRbyte)));
            }
            mDestination.Ranging.SupportedCurrentRanges = cr;

            // Potential ranges are copied only when the source has a RangingPotential. In that
            // case the destination's RangingPotential is dereferenced directly, so it must exist
            // as well.
            if (mSource.RangingPotential != null)
            {
                List<PotentialRange> potr = new List<PotentialRange>();
                foreach (PotentialRange range in mSource.RangingPotential.SupportedPotentialRanges)
                {
                    potr.Add(new PotentialRange(range.PR));
                }
                mDestination.RangingPotential.SupportedPotentialRanges = potr;
            }

            // The serialized text is applied only after both ranging lists have been assigned to
            // the destination.
            mDestination.Deserialize(writer.ToString());

            //restore filepath
            mDestination.MethodFilename = mSource.MethodFilename;
            // Set directly from the source after deserialization, so any value the text gave this
            // flag is replaced by the source's value.
            mDestination.UseHWSync = mSource.UseHWSync;
            // The comparison runs after Deserialize, so it sees the destination's Technique as it
            // stands after the text was loaded.
            if (mDestination.Technique != mSource.Technique)
            {
                //reset ocp mode
                mDestination.OCPmode = 0;
            }
        }

        public void ResetView()
        {
            this.ViewLeft = 0.0f;
            this.ViewRight = 0.0f;
        }

        /// <summary>
        /// Clearing the event field releases every reference this instance holds to subscribed
        /// handlers and their targets at once.
        /// </summary>
        public void Dispose()
        {
            this.PropertyChanged = null;
        }

        /// <summary>
        /// Returns true when at least two of AuxInput, CEPotential and PotentialExtraRE are set.
        /// For example, a mask of AuxInput | CEPotential counts 2 and passes, while AuxInput alone
        /// counts 1 and fails.
        /// </summary>
        protected static bool ExtraValueMskContainsAnyOrMorePStat(ExtraValueMask extraValueMsk)
        {
            return ExtraValueMskContainsAnyOrMore(
                extraValueMsk,
                new ExtraValueMask[] {
                    ExtraValueMask.AuxInput,
                    ExtraValueMask.CEPotential,
                    ExtraValueMask.PotentialExtraRE
                }, 2);
        }

        /// <summary>
        /// Returns true only when AuxInput is set, since it is the single candidate and one match
        /// is required.
        /// </summary>
        protected static bool ExtraValueMskContainsAnyOrMoreGStat(ExtraValueMask extraValueMsk)
        {
            return ExtraValueMskContainsAnyOrMore(
                extraValueMsk,
                new ExtraValueMask[] {
                    ExtraValueMask.AuxInput
                }, 1);
        }


        /// <summary>
        /// Counts the candidates whose every bit is present in the mask, then compares that count
        /// with nOrMore. A multi-bit candidate needs all its bits, a candidate with value zero
        /// always counts, and an nOrMore of zero or less always returns true.
        /// </summary>
        protected static bool ExtraValueMskContainsAnyOrMore(ExtraValueMask extraValueMsk, IReadOnlyList<ExtraValueMask> extraValues, int nOrMore = 1)
        {
            return extraValues.Count(a => (extraValueMsk & a) == a) >= nOrMore;
        }

        /// <summary>
        /// Sets the input limit on a property of a method based on device capabilities. For example the max or min of a potential or current value.
        /// </summary>
        /// <typeparam name="T">The type of the value to set</typeparam>
        /// <param name="propertyInfo">The PropertyInfo of the property to set</param>
        /// <param name="inputLimitValue">The value to set the property to</param>
        /// <param name="capabilities">The DeviceCapabilities instance of the connected device</param>
        public virtual void SetMethodParameterInputLimit<T>(System.Reflection.PropertyInfo propertyInfo, T inputLimitValue, DeviceCapabilities capabilities)
        {
            // The base implementation ignores capabilities and writes the value by reflection, and
            // derived methods may override it. Reflection throws if the property has no setter or
            // T is not assignable to the property's type.
            propertyInfo.SetValue(this, inputLimitValue);
        }

        /// <summary>
        /// Holds multiplexer switch options. OCPMode comes in through the constructor and is left
        /// out of ToString and ParseString, so a string round trip keeps the other five fields but
        /// not OCPMode.
        /// </summary>
        public class MuxSettings
        {
            /// <summary>
            /// The numeric values 0, 1 and 2 are what ToString writes and ParseString reads back.
            /// </summary>
            public enum UnselWESetting { FLOAT, GND, VSTDBY }

            public UnselWESetting UnselWE = UnselWESetting.FLOAT;
            public bool ConnSEWE = false;
            public bool ConnectCERE = false;
            public bool CommonCERE = false;
            public bool OCPMode;
            public bool SwitchBoxOn = false;

            public MuxSettings(bool OCPMode)
            {
                this.OCPMode = OCPMode;
            }

            /// <summary>Creates a formatted, human-readable string.</summary>
            public override string ToString()
            {
                // Output looks like "1|False|True|False|True". The enum is written as its number
                // and the booleans as True or False text, which bool.TryParse reads back
                // regardless of case.
                return string.Format("{0}|{1}|{2}|{3}|{4}", (int)UnselWE, ConnSEWE, ConnectCERE, CommonCERE, SwitchBoxOn);
            }

            /// <summary>
            /// Convert human-readable string to MuxSettings
            /// </summary>
            public static MuxSettings FromString(string muxSettings)
            {
                // The new instance starts with OCPMode false, since the string does not carry that
                // flag.
                MuxSettings ms = new MuxSettings(false);
                ParseString(ms, muxSettings);
                return ms;
            }

            /// <summary>
            /// Fields missing from a shorter string keep this instance's current values, so parsing
            /// "2" alone changes only UnselWE.
            /// </summary>
            public void ParseString(string muxSettings)
            {
                ParseString(this, muxSettings);
            }

            public static void ParseString(MuxSettings settings, string muxSettings)
            {
                // A null string throws here. An empty string splits into one empty part, which
                // fails to parse and sets UnselWE to FLOAT.
                string[] splitted = muxSettings.Split('|');
                if (splitted.Length > 0)
                {
                    int num = 0;
                    // A failed TryParse leaves num at 0, so unreadable text selects FLOAT. The
                    // cast does not check the range, so a number such as 7 is stored as given.
                    int.TryParse(splitted[0], out num);
                    settings.UnselWE = (UnselWESetting)num;
                }
                if (splitted.Length > 1)
                {
                    bool b = false;
                    // A field that fails to parse becomes false instead of keeping its previous
                    // value. The same holds for the three fields below.
                    bool.TryParse(splitted[1], out b);
                    settings.ConnSEWE = b;
                }
                if (splitted.Length > 2)
                {
                    bool b = false;
                    bool.TryParse(splitted[2], out b);
                    settings.ConnectCERE = b;
                }
                if (splitted.Length > 3)
                {
                    bool b = false;
                    bool.TryParse(splitted[3], out b);
                    settings.CommonCERE = b;
                }
                if (splitted.Length > 4)
                {
                    bool b = false;
                    bool.TryParse(splitted[4], out b);
                    settings.SwitchBoxOn = b;
                }
            }

            /// <summary>
            /// method to retrieve the MultiplexerSettings as bit flags
            /// </summary>
            public uint GetBits(MuxType muxType)
            {
                // Only MuxType.Protocol is handled, and any other value throws ArgumentException.
                // The unselected-WE state occupies the two lowest bits: GND sets 2, VSTDBY sets 3
                // and FLOAT sets nothing.
                if (muxType == MuxType.Protocol)
                {
                    uint val = 0;
                    switch (this.UnselWE)
                    {
                        case UnselWESetting.FLOAT:
                            val = val |= 0;
                            break;
                        case UnselWESetting.GND:
                            val |= 2;
                            break;
                        case UnselWESetting.VSTDBY:
                            val |= 3;
                            break;
                        // A value outside the enum, which ParseString can store, adds no bits and
                        // so encodes like FLOAT.
                        default:
                            break;
                    }

                    // Unlike the flags below, this bit is set when the connection is off. Example:
                    // GND, ConnSEWE false, ConnectCERE true, CommonCERE false, OCPMode false and
                    // SwitchBoxOn false give 2 | 4 | 8 | 256 = 270.
                    if (!this.ConnSEWE)
                        val |= 4;

                    if (this.ConnectCERE)
                        val |= 8;

                    if (this.CommonCERE)
                        val |= 16;

                    if (OCPMode)
                        val |= 32;

                    // Exactly one of 128 and 256 is always set, so every result carries a
                    // switch-box indication.
                    if (this.SwitchBoxOn)
                        val |= 128;
                    else
                        val |= 256;

                    return val;
                }

                throw new ArgumentException("unexpected MuxType value: " + muxType.ToString());
            }


            /// <summary>
            /// method to retrieve the value for the MuxSetting Protocol option (method only for parsing into the communication protocol)
            /// </summary>
            public uint GetMuxProtocolSettingsBitsMS()
            {
                // Encodes the same options as GetBits in a different layout and without a MuxType
                // check. GND sets 256 and VSTDBY sets 384 (256 | 128). ConnSEWE false sets 64, and
                // ConnectCERE, CommonCERE and OCPMode set 32, 16 and 8. The settings from the
                // GetBits example give 256 | 64 | 32 | 4 = 356.
                uint val = 0;
                switch (this.UnselWE)
                {
                    case UnselWESetting.FLOAT:
                        val = val |= 0;
                        break;
                    case UnselWESetting.GND:
                        val |= 256;
                        break;
                    case UnselWESetting.VSTDBY:
                        val |= 384;
                        break;
                }

                if (!this.ConnSEWE)
                    val |= 64;

                if (this.ConnectCERE)
                    val |= 32;

                if (this.CommonCERE)
                    val |= 16;

                if (OCPMode)
                    val |= 8;


                // As in GetBits, exactly one switch-box bit, 2 or 4, is set. The value 1 is never
                // set by this method.
                if (this.SwitchBoxOn)
                    val |= 2;
                else
                    val |= 4;

                return val;
            }
        }


        /// <summary>
        /// CalnoRen bipot modus
        /// </summary>
        public enum EnumCalnoRenBipotMode
        {
            constant = 0,
            offset = 1
        }
        /// <summary>
        /// Both has the value of Current and Potential combined (1 | 2 = 3).
        /// </summary>
        public enum RangingTypes
        {
            /// <summary>No Ranging</summary>
            None = 0,
            /// <summary>Current Ranging</summary>
            Current = 1,
            /// <summary>Potential Ranging</summary>
            Potential = 2,
            /// <summary>Current and Potential Ranging</summary>
            Both = 3
        }

        /// <summary>Id of the available techniques proxied by name</summary>
        public enum TechniqueIds
        {
            /// <summary>
            /// These values match the numbers FromTechniqueNumber accepts, and 16 is unused. The
            /// values count, not the declaration order: LinearSweepPotentiometry (17) is declared
            /// before MixedMode (15).
            /// </summary>
            LinearSweep = 0,
            DifferentialPulse = 1,
            SquareWave = 2,
            NormalPulse = 3,
            ACVoltammetry = 4,
            CyclicVoltammetry = 5,
            ChronoPotStripping = 6,
            AmperometricDetection = 7,
            PulsedAmpDetection = 8,
            FastAmperometry = 9,
            Potentiometry = 10,
            MultiplePulseAmperometry = 11,
            MultistepAmperometry = 12,
            MultistepPotentiometry = 13,
            ImpedimetricMethod = 14,
            LinearSweepPotentiometry = 17,
            MixedMode = 15,
            ImpedimetricGstatMethod = 18,
            MethodScriptSandbox = 19,
        }

        /// <summary>
        /// Builds one measurement object from the connection, this method, the curve index, type,
        /// buffer and barrier, and awaits its full run. It then returns that object typed as
        /// ActiveMeasurement. An exception from the run propagates to the caller, and nothing is
        /// returned.
        /// </summary>
        public async System.Threading.Tasks.Task<ActiveMeasurement> StartMeasurementAsync(ClientConnection conn, int deviceCurveIndex, MeasType measType, Comm.Buffer shareBuffer, TaskBarrier taskBarrier)
        {
            GenericCommMeasurement command = new GenericCommMeasurement(conn, this, deviceCurveIndex, measType, shareBuffer, taskBarrier);
            await command.RunMeasurementTaskAsync();

            return command;
        }
    }
}
