using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.Common;
using CalnoRen.Comm;
using CalnoRen.DataFiles;
using System;

namespace CalnoRen.Data
{
    /// <summary>
    /// Serialization/Deserialization of a ReadingStatus
    /// </summary>
    public struct VoltageReading : IDataValue
    {

        #region " Constructors "

        /// <summary>
        /// Creates a new instance of <see cref="VoltageReading"/>
        /// </summary>
        /// <param name="status">Status of the reading. Default is Unknown</param>
        /// <param name="timingStatus">flags that indicate if the reading is not on time</param>
        public VoltageReading(ReadingStatus status, TimingStatus timingStatus = TimingStatus.Unknown) : this()
        {
            // Value stays 0 from this().
            this.ReadingStatus = status;
            this.TimingStatus = timingStatus;
            this.Range = new PotentialRange(PotentialRanges.pr1V);
        }


        /// <summary>
        /// Creates a new instance of <see cref="VoltageReading"/>
        /// </summary>
        /// <param name="value">Voltage in Volt</param>
        /// <param name="status">Status of the reading. Default is Unknown</param>
        /// <param name="range"><see cref="PotentialRange"/> the measured <paramref name="value"/> is in.</param>
        /// <param name="timingStatus">flags that indicate if the reading is not on time</param>
        public VoltageReading(double value, ReadingStatus status, PotentialRange range = null, TimingStatus timingStatus = TimingStatus.Unknown) : this()
        {
            Value = value;
            this.ReadingStatus = status;
            this.TimingStatus = timingStatus;
            this.Range = range ?? new PotentialRange(PotentialRanges.pr1V);
        }

        /// <summary>
        /// Creates a VoltageReading from a <see cref="JsonBag"/>
        /// </summary>
        /// <param name="bag"></param>
        /// <param name="coreVersion">version of the PSCore were this object was stored</param>
        public VoltageReading(JsonBag bag, Version coreVersion) : this()
        {
            this.Value = bag.GetValue<double>("V");
            this.ReadingStatus = (ReadingStatus)bag.GetValue<int>("S");

            // ToJsonBag and ToJsonWriter omit "T" when it is Unknown, so a missing key has to read
            // back as Unknown.
            if (bag.ContainsKey("T"))
            {
                this.TimingStatus = (TimingStatus)bag.GetValue<int>("T");
            }
            else
            {
                this.TimingStatus = TimingStatus.Unknown;
            }
            // When the bag has no "R" key, Range falls back to pr1V, like the other constructors.
            if (bag.ContainsKey("R"))
            {
                this.Range = new PotentialRange((PotentialRanges)bag.GetValue<ushort>("R"));
            }
            else
            {
                this.Range = new PotentialRange(PotentialRanges.pr1V);
            }
        }

        #endregion

        #region " Properties "

        /// <summary>
        /// The voltage, with the correct units of the <see cref="Data.PotentialRange"/>
        /// </summary>
        public double ValueInRange => this.Value / this.Range.Factor;

        /// <summary>
        /// The measure voltage in Volt
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Text representation of the voltage
        /// </summary>
        public string Text { get; set; }


        #endregion

        #region "Methods"

        /// <summary>
        /// Get a formatted string for the voltage
        /// </summary>
        /// <returns></returns>
        public string GetFormattedValue()
        {
            // The value is in Volt, not scaled to its range, and is shown with two decimals and at
            // least one integer digit. For example, 1.5 gives "1.50" and 0.004 gives "0.00". The
            // current culture sets the decimal separator.
            return string.Format("{0:#0.00}", Value);
        }

        /// <summary>
        /// Returns a copy of the reading
        /// </summary>
        /// <returns></returns>
        public IDataValue Copy()
        {
            var timingStatus = TimingStatus.Unknown;
            // Only in ConsoleInstrument mode does the copy keep the timing flags; in every other
            // mode they are reset to Unknown.
            if (CorePSLib.OperationMode == OperationMode.ConsoleInstrument)
            {
                timingStatus = TimingStatus;
            }
            // A new PotentialRange is built from PR so the copy does not share the range object. A
            // null Range passes null, and the constructor then turns it into pr1V.
            var copy = new VoltageReading(this.Value, this.ReadingStatus, this.Range == null ? null : new PotentialRange(this.Range.PR), timingStatus);
            return copy;
        }

        /// <summary>
        /// Gets a <see cref="JsonBag"/> version of this reading.
        /// </summary>
        /// <returns></returns>
        public JsonBag ToJsonBag()
        {
            JsonBag bag = new JsonBag
            {
                {"V", Value },
                {"S", (int)ReadingStatus }
            };
            // Unknown is left out to keep the output small. All readers treat a missing "T" as
            // Unknown.
            if (TimingStatus != TimingStatus.Unknown)
            {
                bag["T"] = (int)TimingStatus;
            }
            if (this.Range != null)
            {
                // The range is stored as the ushort value of its PotentialRanges enum.
                bag["R"] = (ushort)this.Range.PR;
            }

            return bag;
        }
        #endregion

        /// <summary>
        /// Status of the reading
        /// </summary>
        public ReadingStatus ReadingStatus;

        /// <summary>
        /// Flags indicating irregular timing
        /// </summary>
        public TimingStatus TimingStatus;

        /// <summary>
        /// The potential range the <see cref="VoltageReading.Value"/> is in
        /// </summary>
        public PotentialRange Range;

        internal static async Task<IDataValue> ParseAsync(JsonReader reader)
        {
            // These presets stay in place for any property the stream leaves out, so a missing "R"
            // gives pr1V here.
            VoltageReading voltageReading = new VoltageReading
            {
                Range = new PotentialRange(PotentialRanges.pr1V),
                TimingStatus = TimingStatus.Unknown,
                ReadingStatus = ReadingStatus.Unknown
            };
            await JsonReaderExtensions.ReadEnumPropertiesAsync<ResultKind>(reader, async key =>
            {
                switch (key)
                {
                    case ResultKind.V:
                    {
                        // A JSON null voltage becomes 0.
                        double? num = await reader.ReadAsDoubleAsync(default(CancellationToken)).ConfigureAwait(false);
                        voltageReading.Value = num.GetValueOrDefault();
                        break;
                    }
                    case ResultKind.S:
                    {
                        int? num2 = await reader.ReadAsInt32Async(default(CancellationToken)).ConfigureAwait(false);
                        // A JSON null status is stored as -1 cast to ReadingStatus.
                        voltageReading.ReadingStatus = (ReadingStatus)num2.GetValueOrDefault(-1);
                        break;
                    }
                    case ResultKind.T:
                    {
                        int? num3 = await reader.ReadAsInt32Async(default(CancellationToken)).ConfigureAwait(false);
                        // A JSON null timing value becomes 0 cast to TimingStatus.
                        voltageReading.TimingStatus = (TimingStatus)num3.GetValueOrDefault();
                        break;
                    }
                    case ResultKind.R:
                    {
                        ushort range = await JsonReaderExtensions.ReadUInt16Async(reader).ConfigureAwait(false);
                        voltageReading.Range = new PotentialRange((PotentialRanges)range);
                        break;
                    }
                }
            }, false).ConfigureAwait(false);
            return voltageReading;
        }

        /// <summary>
        /// Writes only the properties, not the object braces, so the caller must open and close the
        /// object. The keys match the ResultKind names that ParseAsync reads.
        /// </summary>
        public async Task ToJsonWriter(JsonWriter jw, CancellationToken cancellationToken)
        {
            await JsonWriteHelpers.WritePropertyValueAsync(jw, "V", Value, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyValueAsync(jw, "S", (int)ReadingStatus, cancellationToken).ConfigureAwait(false);
            if (TimingStatus != TimingStatus.Unknown)
            {
                await JsonWriteHelpers.WritePropertyValueAsync(jw, "T", (int)TimingStatus, cancellationToken).ConfigureAwait(false);
            }
            if (this.Range != null)
            {
                await JsonWriteHelpers.WritePropertyValueAsync(jw, "R", (ushort)this.Range.PR, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
