using Newtonsoft.Json;
using CalnoRen.Comm;
using CalnoRen.DataFiles;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Data
{
    /// <summary>
    /// Current reading (i.e. current + current range)
    /// </summary>
    public struct CurrentReading : IDataValue
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of a DataBlocks.CurrentReading with only a status
        /// </summary>
        /// <param name="status">Status of the reading.</param>
        public CurrentReading(ReadingStatus status, TimingStatus timingStatus = TimingStatus.Unknown)
            : this()
        {
            // Value stays 0 and CurrentRange stays null when only a status is given.
            ReadingStatus = status;
            TimingStatus = timingStatus;
        }

        /// <summary>
        /// Initializes a new instance of a DataBlocks.CurrentReading from a row of measurement data with the specific CurrentRange.
        /// </summary>
        /// <param name="value">A measurement point (in nA)</param>
        /// <param name="range">Used currentrange</param>
        /// <param name="status">Status of the reading.</param>
        public CurrentReading(double value, CurrentRange range, ReadingStatus status, TimingStatus timingStatus = TimingStatus.Unknown)
            : this()
        {
            Value = value;
            CurrentRange = range;
            ReadingStatus = status;
            TimingStatus = timingStatus;
        }

        /// <summary>
        /// Converts JsonBag into a CurrentReading.
        /// </summary>
        /// <param name="bag">The JsonBag</param>
        /// <param name="coreVersion">Version of the core</param>
        public CurrentReading(JsonBag bag, Version coreVersion) : this()
        {
            //39 code:  Current reading struc: nA, C, status
            Value = bag.GetValue<double>(ParameterKind.V.ToString());
            // A nested R bag takes precedence; bags without it carry the range as the single C
            // byte, which is what ToJsonBag writes.
            var crBag = bag.GetValue<JsonBag>(ParameterKind.R.ToString());
            if (crBag == null)
                CurrentRange = new CurrentRange(bag.GetValue<sbyte>(ParameterKind.C.ToString()));
            else
                CurrentRange = new CurrentRange(crBag, coreVersion);

            ReadingStatus = (ReadingStatus)bag.GetValue<int>(ParameterKind.S.ToString());

            // A missing T means Unknown, matching ToJsonBag, which leaves T out when it is
            // Unknown.
            if (bag.ContainsKey(ParameterKind.T.ToString()))
            {
                TimingStatus = (TimingStatus)bag.GetValue<int>(ParameterKind.T.ToString());
            }
            else
            {
                TimingStatus = TimingStatus.Unknown;
            }

            // Gain is applied only after the range is built, because constructing a CurrentRange
            // replaces the object that holds the gain.
            if (bag.ContainsKey(ParameterKind.G.ToString()))
            {
                this.CurrentRange.SetGain(bag.GetValue<sbyte>(ParameterKind.G.ToString()));
            }
        }

        #endregion

        #region Static methods
        internal static async Task<IDataValue> FromJsonReaderAsync(JsonReader jr)
        {
            // These defaults stand for any property that is absent from the stream.
            var result = new CurrentReading()
            {
                TimingStatus = TimingStatus.Unknown,
                ReadingStatus = ReadingStatus.Unknown,
                CurrentRange = new CurrentRange(CurrentRanges.cr1uA)
            };
            await JsonReaderExtensions.ReadEnumPropertiesAsync<ParameterKind>(jr, async (token) =>
            {
                switch (token)
                {
                    case ParameterKind.V:
                        // A null V value reads as 0.
                        result.Value = (await jr.ReadAsDoubleAsync().ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case ParameterKind.S:
                        // A null S value becomes -1 cast to ReadingStatus rather than the default
                        // of zero.
                        result.ReadingStatus = (ReadingStatus)(await jr.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault(-1);
                        break;
                    case ParameterKind.T:
                        result.TimingStatus = (TimingStatus)(await jr.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case ParameterKind.R:
                        // A null range from ReadAsync falls back to the same cr1uA default used
                        // above.
                        result.CurrentRange = await CurrentRange.ReadAsync(jr).ConfigureAwait(false) ?? new CurrentRange(CurrentRanges.cr1uA);
                        break;
                    case ParameterKind.C:
                        sbyte ccrVal = await JsonReaderExtensions.ReadSByteAsync(jr).ConfigureAwait(false);
                        result.CurrentRange = new CurrentRange(ccrVal);
                        break;
                    // G changes whatever range object is current, so it only survives when it
                    // comes after R or C in the stream; a later R or C replaces the range and
                    // drops the gain.
                    case ParameterKind.G:
                        sbyte gVal = await JsonReaderExtensions.ReadSByteAsync(jr).ConfigureAwait(false);
                        result.CurrentRange.SetGain(gVal);
                        break;
                }
            }, false).ConfigureAwait(false);

            return result;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Convert this reading to a dictionary of key/value pairs
        /// </summary>
        /// <returns>The dictionary</returns>
        public JsonBag ToJsonBag()
        {
            var result = new JsonBag();
            result[ParameterKind.V.ToString()] = Value;
            // Only the C byte is written, never the nested R form, though both are accepted on
            // input.
            if (CurrentRange != null)
                result[ParameterKind.C.ToString()] = CurrentRange.CRbyte;
            result[ParameterKind.S.ToString()] = (int)ReadingStatus;
            if (TimingStatus != TimingStatus.Unknown)
            {
                result[ParameterKind.T.ToString()] = (int)TimingStatus;
            }
            // Gain is written only when it has been set, so a reader leaves it untouched when G is
            // absent.
            if (CurrentRange != null && CurrentRange.Gain != null)
            {
                result[ParameterKind.G.ToString()] = CurrentRange.Gain;
            }

            return result;
        }

        /// <summary>
        /// No start or end object is written here, so this must be called inside an open JSON
        /// object; the property order matches ToJsonBag.
        /// </summary>
        public async Task ToJsonWriter(JsonWriter jw, CancellationToken cancellationToken)
        {
            await JsonWriteHelpers.WritePropertyAsync(jw, ParameterKind.V.ToString(), Value, cancellationToken).ConfigureAwait(false);

            if (CurrentRange != null)
                await JsonWriteHelpers.WritePropertyAsync(jw, ParameterKind.C.ToString(), CurrentRange.CRbyte, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyAsync(jw, ParameterKind.S.ToString(), (int)ReadingStatus, cancellationToken).ConfigureAwait(false);
            if (TimingStatus != TimingStatus.Unknown)
                await JsonWriteHelpers.WritePropertyAsync(jw, ParameterKind.T.ToString(), (int)TimingStatus, cancellationToken).ConfigureAwait(false);
            if (CurrentRange != null && CurrentRange.Gain != null)
                await JsonWriteHelpers.WritePropertyAsync(jw, ParameterKind.G.ToString(), CurrentRange.Gain, cancellationToken).ConfigureAwait(false);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the reading value expressed in the unit of its current range.
        /// </summary>
        public double ValueInRange => Value / CurrentRange.Factor;

        /// <summary>
        /// Gets the original reading value in nA. Use ValueInRange to continue with string representation of measurement value.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// This is the literal reading value as it was received by the instrument, for example "NO CURRENT RANGE"
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Current range used for the reading
        /// </summary>
        public CurrentRange CurrentRange;

        /// <summary>
        /// Status of read
        /// </summary>
        public ReadingStatus ReadingStatus;

        public TimingStatus TimingStatus;
        #endregion

        /// <summary>
        /// Returns the value as a string.
        /// </summary>
        /// <returns>String of current reading</returns>
        public string GetFormattedValue()
        {
            return string.Format(Resources.StringTable.Static_LanguageResources.Npgu1Mmmm_wvx4, this.Value);
        }

        public string GetFormattedValueInCR()
        {
            return string.Format(Resources.StringTable.Static_LanguageResources.Npgu1Mhxy_nca9, this.ValueInRange);
        }

        public IDataValue Copy()
        {
            // A new CurrentRange is built from its byte so the copy and the source never share the
            // mutable range object; Text is not carried over.
            return new CurrentReading(this.Value, this.CurrentRange == null ? null : new CurrentRange(CurrentRange.GetCRfromCRByte(this.CurrentRange.CRbyte)), this.ReadingStatus, this.TimingStatus);
        }
    }
}
