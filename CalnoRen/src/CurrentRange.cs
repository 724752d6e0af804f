namespace CalnoRen
{
    using CalnoRen.Devices;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The current range set in a measurement. This current range class also holds information about the CurrentRange byte and the current range factor.
    /// </summary>
    public partial class CurrentRange : System.IComparable, IRange
    {
        /// <summary>
        /// Default ranges for available devices.
        /// </summary>
        public static CurrentRange[] AvailableCurrentRanges = new CurrentRange[]
        {
            new CurrentRange(CurrentRanges.cr100pA),
            new CurrentRange(CurrentRanges.cr1nA),
            new CurrentRange(CurrentRanges.cr10nA),
            new CurrentRange(CurrentRanges.cr100nA),
            new CurrentRange(CurrentRanges.cr1uA),
            new CurrentRange(CurrentRanges.cr10uA),
            new CurrentRange(CurrentRanges.cr100uA),
            new CurrentRange(CurrentRanges.cr1mA),
            new CurrentRange(CurrentRanges.cr10mA),
            new CurrentRange(CurrentRanges.cr100mA)
        };

        /// <summary>
        /// Creates JSON representation of object.
        /// </summary>
        public virtual DataFiles.JsonBag ToJsonBag()
        {
            var toolname = new DataFiles.JsonBag();
            toolname[BagKey.Description.ToString()] = this.Description;
            toolname[BagKey.Factor.ToString()] = this.Factor;
            toolname[BagKey.CRbyte.ToString()] = this.CRbyte;
            return toolname;
        }
        /// <summary>
        /// Deserializes a JSON string.
        /// </summary>
        internal static async System.Threading.Tasks.Task<CurrentRange> ReadAsync(Newtonsoft.Json.JsonReader reader)
        {
            // 127 is what reaches the constructor if the reader yields no CRbyte property.
            sbyte crbyte = 127;
            await JsonReaderExtensions.ReadEnumPropertiesAsync<BagKey>(reader, async key =>
            {
                if (key == BagKey.CRbyte)
                    crbyte = await JsonReaderExtensions.ReadSByteAsync(reader).ConfigureAwait(false);
                else
                    await reader.SkipAsync().ConfigureAwait(false);
            }, false).ConfigureAwait(false);
            return new CurrentRange(crbyte);
        }

        /// <param name="crbyte">CR byte.</param>
        public CurrentRange(sbyte crbyte) : this(GetCRfromCRByte(crbyte))
        {
        }

        /// <summary>Reads the range back from what <see cref="ToJsonBag"/> writes (by its CR byte).</summary>
        public CurrentRange(DataFiles.JsonBag bag, Version coreVersion) : this(bag.GetValue<sbyte>(BagKey.CRbyte.ToString()))
        {
        }

        /// <summary>Offset of the range in the instrument's range table (from its metadata).</summary>
        public sbyte Offset { get; private set; }

        internal void SetOffset(sbyte offset) => Offset = offset;

        /// <summary>
        /// Thrown for a CR byte outside the ranges the instrument knows.
        /// </summary>
        public class InvalidCRByte : System.Exception
        {
            public InvalidCRByte(sbyte crByte) : base("Invalid current range byte: " + crByte) { }
        }

        /// <param name="cr">the current range.</param>
        public CurrentRange(CurrentRanges cr)
        {
            // The label falls back to "CR Auto" for unlisted values, but GetCRFactor throws
            // ArgumentOutOfRangeException for them, so this constructor throws.
            Init(GetCRByte(cr), GetCRString(cr), GetCRFactor(cr));
        }

        /// <param name="crbyte">CR byte</param>
        /// <param name="description">string representation of the CR</param>
        /// <param name="factor">the CR factor</param>       
        private void Init(sbyte crbyte, string description, float factor)
        {
            CRbyte = crbyte;
            Factor = factor;
            Description = description;
        }

        /// <summary>
        /// Gets the CR string.
        /// </summary>
        /// <param name="cr">the current range.</param>
        /// <returns>the CR string.</returns>
        public static string GetCRString(CurrentRanges cr)
        {
            switch (cr)
            {
                case CurrentRanges.cr100pA: return "100 pA";
                case CurrentRanges.cr1nA: return "1 nA";
                case CurrentRanges.cr10nA: return "10 nA";
                case CurrentRanges.cr100nA: return "100 nA";
                case CurrentRanges.cr1uA: return "1 µA";
                case CurrentRanges.cr10uA: return "10 µA";
                case CurrentRanges.cr100uA: return "100 µA";
                case CurrentRanges.cr1mA: return "1 mA";
                case CurrentRanges.cr10mA: return "10 mA";
                case CurrentRanges.cr100mA: return "100 mA";

                case CurrentRanges.cr2uA: return "2 µA";
                case CurrentRanges.cr4uA: return "4 µA";
                case CurrentRanges.cr8uA: return "8 µA";
                case CurrentRanges.cr16uA: return "16 µA";
                case CurrentRanges.cr32uA: return "32 µA";
                case CurrentRanges.cr63uA: return "63 µA";
                case CurrentRanges.cr125uA: return "125 µA";
                case CurrentRanges.cr250uA: return "250 µA";
                case CurrentRanges.cr500uA: return "500 µA";
                case CurrentRanges.cr5mA: return "5 mA";
                case CurrentRanges.cr6uA: return "6.25 µA";
                case CurrentRanges.cr13uA: return "12.5 µA";
                case CurrentRanges.cr25uA: return "25 µA";
                case CurrentRanges.cr50uA: return "50 µA";
                case CurrentRanges.cr200uA: return "200 µA";
                case CurrentRanges.cr1mA_shunt: return "1 mA shunt";
                case CurrentRanges.cr10mA_shunt: return "10 mA shunt";
                case CurrentRanges.cr100mA_shunt: return "100 mA shunt";
                case CurrentRanges.cr1A: return "1 A";
                case CurrentRanges.cr2500uA: return "2500 µA";
                case CurrentRanges.cr5A: return "5 A";
                case CurrentRanges.cr10A: return "10 A";
                default: return "CR Auto";
            }
        }

        /// <summary>
        /// Gets the CR from the CR byte.
        /// </summary>
        /// <param name="s">CR byte.</param>
        /// <returns>the current range.</returns>
        public static CurrentRanges GetCRfromCRByte(sbyte s)
        {
            // Byte 15 is treated as -1, so both map to enum value 0.
            if (s == 0xF)
                s = -1; // changing 0x0F to 0xff for internal conversion

            int res = s + 0x01;
            return (CurrentRanges)res;
        }

        /// <summary>
        /// Gets the CR byte.
        /// </summary>
        /// <param name="cr">the current range.</param>
        /// <returns>the CR byte.</returns>
        public static sbyte GetCRByte(CurrentRanges cr)
        {
            // The byte is always the enum value minus one, so enum 0 becomes byte -1.
            var sb = (sbyte)((int)cr - 1);
            return sb;
        }

        /// <summary>
        /// Gets the CR factor.
        /// </summary>
        /// <param name="cr">the current range.</param>
        /// <returns>the CR factor.</returns>
        public static float GetCRFactor(CurrentRanges cr)
        {
            switch (cr)
            {
                case CurrentRanges.cr100pA: return 1e-4f;
                case CurrentRanges.cr1nA: return 1e-3f;
                case CurrentRanges.cr10nA: return 1e-2f;
                case CurrentRanges.cr100nA: return 1e-1f;
                case CurrentRanges.cr1uA: return 1f;
                case CurrentRanges.cr10uA: return 1e+1f;
                case CurrentRanges.cr100uA: return 1e+2f;
                case CurrentRanges.cr1mA: return 1e+3f;
                case CurrentRanges.cr10mA: return 1e+4f;
                case CurrentRanges.cr100mA: return 1e+5f;

                // Labels round these factors, for example "2 µA" for 1.953125 and "63 µA" for
                // 62.5. Comparison and Format use the exact factor.
                case CurrentRanges.cr2uA: return 1.953125f;
                case CurrentRanges.cr4uA: return 3.906250f;
                case CurrentRanges.cr8uA: return 7.812500f;
                case CurrentRanges.cr16uA: return 15.62500f;
                case CurrentRanges.cr32uA: return 31.25000f;
                case CurrentRanges.cr63uA: return 62.50000f;
                case CurrentRanges.cr125uA: return 125.0000f;
                case CurrentRanges.cr250uA: return 250.0000f;
                case CurrentRanges.cr500uA: return 500.0000f;

                case CurrentRanges.cr5mA: return 5000f;
                case CurrentRanges.cr6uA: return 6.25f;
                case CurrentRanges.cr13uA: return 12.5f;
                case CurrentRanges.cr25uA: return 25.0f;
                case CurrentRanges.cr50uA: return 50.0f;
                case CurrentRanges.cr200uA: return 200.0f;
                // The shunt ranges share their factors with cr1mA, cr10mA and cr100mA, so they
                // sort level with them while staying unequal.
                case CurrentRanges.cr1mA_shunt: return 1e+03f;
                case CurrentRanges.cr10mA_shunt: return 1e+04f;
                case CurrentRanges.cr100mA_shunt: return 1e+05f;
                case CurrentRanges.cr1A: return 1e+06f;
                case CurrentRanges.cr2500uA: return 2500f;
                case CurrentRanges.cr5A: return 5e+06f;
                case CurrentRanges.cr10A: return 1e+07f;
                default: throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets the CR ranges from a list of bytes.
        /// </summary>
        /// <param name="minRange">starting byte value</param>
        /// <param name="maxRange">ending byte value</param>
        /// <returns>List of CurrentRange</returns>
        /// <remarks>Legacy method, please only use it for backwardscompatability with previous SDKs</remarks>
        [Obsolete("Legacy method used for backwardscompatability with previous SDKs")]
        public static List<CurrentRange> GetRanges(int minRange, int maxRange)
        {
            var l = maxRange - minRange + 1;
            var crlist = new List<CurrentRange>(l);
            // The list index is byte + 1, so byte -1 reads entry 0, and the bounds -1..8 return
            // all ten entries. Other bounds throw IndexOutOfRangeException, and maxRange below
            // minRange - 1 makes a negative capacity, which throws.
            for (int i = minRange + 1; i <= maxRange + 1; i++)
            {
                crlist.Add(AvailableCurrentRanges[i]);
            }

            return crlist;
        }


        /// <param name="cranges">CurrentRanges array</param> 
        public static List<CurrentRange> GetRanges(CurrentRanges[] cranges)
        {
            var crlist = new List<CurrentRange>();
            foreach (var c in cranges)
            {
                crlist.Add(new CurrentRange(c));
            }
            return crlist;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            // Hashes only CRbyte to stay consistent with Equals and ==, so Gain, Factor and
            // Description play no part in equality.
            return CRbyte.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">obj</param>
        public override bool Equals(object obj)
        {
            var that = obj as CurrentRange;

            return (that != null) && this.CRbyte == that.CRbyte;
        }

        private void RangeCheck()
        {
            // Valid bytes are -1 through 8, ten values, one for each entry in
            // AvailableCurrentRanges.
            if (CRbyte < -1 || CRbyte > 8)
            {
                throw new InvalidCRByte(CRbyte);
            }
        }

        /// <summary>
        /// Gets the string representation of the CR.
        /// </summary>
        public string Description { get; private set; }


        /// <summary>
        /// Gets the CR factor.
        /// </summary>
        public float Factor { get; private set; }

        /// <summary>
        /// Gets the CR byte.
        /// </summary>
        public sbyte CRbyte { get; private set; }


        /// <summary>
        /// Returns this instance's <see cref="CalnoRen.CurrentRanges"/>.
        /// </summary>
        public CurrentRanges Range
        {
            // This is the same offset as GetCRfromCRByte, but 15 is not remapped here: byte 15
            // yields enum value 16.
            get { return (CurrentRanges)this.CRbyte + 1; }
        }


        /// <summary>
        /// Gets the current range gain in case of a booster setup (0-4)
        /// </summary>
        /// <remarks>
        /// Gain is null if there is no OptionalSetupDetected.
        /// </remarks>
        public sbyte? Gain { get; private set; }

        internal void SetGain(sbyte? gain)
        {
            this.Gain = gain;
        }

        /// <param name="that">The object that is being compared to.</param>
        /// <returns>Integer less than 0, 0 or greater than 0 if this object is less than, equal to or greater than that object</returns>
        public int CompareTo(object that)
        {
            // Ordering is by Factor, but equality is by CRbyte. Two ranges with the same factor
            // and different bytes compare as 0 here and satisfy both <= and >=, yet == is false. A
            // null or non-CurrentRange argument throws.
            return Math.Sign(this.Factor - ((CurrentRange)that).Factor);
        }

        /// <summary>
        /// Determines whether two CurrentRange objects have different values.
        /// </summary>
        /// <param name="a">The first CurrentRange</param>
        /// <param name="b">The second CurrentRange</param>
        /// <returns>Returns <code>false</code> if the CurrentRange objects are equal, <code>true</code> otherwise</returns>
        public static bool operator !=(CurrentRange a, CurrentRange b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Determines whether two CurrentRange objects have the same value
        /// </summary>
        /// <param name="a">The first CurrentRange</param>
        /// <param name="b">The second CurrentRange</param>
        /// <returns>Returns <code>true</code> if the CurrentRange objects are the same, <code>false</code> otherwise</returns>
        public static bool operator ==(CurrentRange a, CurrentRange b)
        {
            // The object casts avoid calling this operator recursively when checking for null.
            return // They have the same CR byte, or both arguments are null 
                   (((object)a != null && (object)b != null && a.CRbyte == b.CRbyte) || ((object)a == null && (object)b == null));

        }

        /// <summary>
        /// Check whether one CurrentRange is less than another
        /// </summary>
        /// <param name="a">The left side of the comparisson</param>
        /// <param name="b">The right side of the comparisson</param>
        /// <returns>true if a is less than b</returns>
        public static bool operator <(CurrentRange a, CurrentRange b)
        {
            // A null operand throws NullReferenceException in all four ordering operators.
            return a.Factor < b.Factor;
        }

        /// <summary>
        /// Check whether one CurrentRange is greater than another
        /// </summary>
        /// <param name="a">The left side of the comparison</param>
        /// <param name="b">The right side of the comparison</param>
        /// <returns>true if a is greater than b</returns>
        public static bool operator >(CurrentRange a, CurrentRange b)
        {
            return a.Factor > b.Factor;
        }

        /// <summary>
        /// Check whether one CurrentRange is greater or equal than another
        /// </summary>
        /// <param name="a">The left side of the comparison</param>
        /// <param name="b">The right side of the comparison</param>
        /// <returns>true if a is greater than or equal to b</returns>
        public static bool operator >=(CurrentRange a, CurrentRange b)
        {
            return a.Factor >= b.Factor;
        }

        /// <summary>
        /// Check whether one CurrentRange is less or equal than another
        /// </summary>
        /// <param name="a">The left side of the comparisson</param>
        /// <param name="b">The right side of the comparisson</param>
        /// <returns>true if a is less or equal than b</returns>
        public static bool operator <=(CurrentRange a, CurrentRange b)
        {
            return a.Factor <= b.Factor;
        }

        /// <summary>
        /// Gets a CurrentRange that satisfies the given current.
        /// </summary>
        /// <param name="p">The current in microamperes (µA).</param>
        /// <returns>CurrentRange</returns>
        public static CurrentRange FromMicroamps(double p)
        {
            // The cast truncates toward zero before adding 3. 250 gives 2 + 3 = 5; both 0.5 and 1
            // give 3.
            return CurrentRange.FromCRByte((sbyte)((int)Math.Log10(p) + 3));
        }

        /// <summary>
        /// Gets the optimal CR for a given current.
        /// </summary>
        /// <param name="current">Current in Ampere</param>
        /// <param name="capab">Device capabilities</param>
        /// <returns>Integer (byte)</returns>
        public sbyte GetOptimalRangeForCurrent(double current, DeviceCapabilities capab)
        {
            // Zero current returns byte 0 directly, bypassing MaxCurrent and the lower clamp.
            if (current == 0)
            {
                return 0;
            }

            // Convert.ToInt32 rounds to the nearest integer rather than truncating. 2e-3 gives
            // log10(2) = 0.30, so cr = 0; 5e-2 gives log10(50) = 1.70, so cr = 2.
            int cr = Convert.ToInt32(Math.Log10(Math.Abs(current * 1000)));
            // Scales the current into cr's decade: 5e-2 / 10^(2-3) = 0.5, and 2e-3 / 10^(0-3) = 2.
            var currentmicroamps = current / Math.Pow(10, (cr - 3));

            if (Math.Abs(currentmicroamps) > capab.MaxCurrent)
            {
                cr++;
            }

            // Clamps only from below, to the first supported range, so the first entry must be the
            // lowest. First() throws on an empty list, and there is no upper clamp.
            if (cr < capab.SupportedRanges.First().CRbyte)
            {
                cr = capab.SupportedRanges.First().CRbyte;
            }

            // Throws OverflowException if cr is outside -128..127.
            return Convert.ToSByte(cr);
        }


        /// <summary>
        /// Gets the CurrentRange object from the CR byte
        /// </summary>
        /// <param name="p">CR byte</param>
        /// <returns>CurrentRange object</returns>
        [Obsolete("Usages of this method can be replaced by a call to the new contructor CurrentRange(sbyte crbyte).")]
        public static CurrentRange FromCRByte(sbyte p)
        {
            if (p == 15)
                p = -1;

            return new CurrentRange(p);
        }

        /// <summary>
        /// Returns the nearest lower CurrentRange defined in the Ranging object.
        /// </summary>
        /// <param name="range">Ranging which defines the current ranges used in the measurement</param>
        /// <returns>Nearest lower CurrentRange</returns>
        public CurrentRange Lower(Ranging range)
        {
            // Contains uses Equals, so membership is decided by CRbyte alone. Nearest prefers
            // ranges at or above this, so a snapped cr is usually not lower.
            var cr = !range.SupportedCurrentRanges.Contains(this) ? this.Nearest(range.SupportedCurrentRanges) : this;

            if (cr <= range.MinimumCurrentRange)
                return range.MinimumCurrentRange;

            if (cr < this)
                return cr;

            // Picks the supported range with the smallest positive gap below this. If none is
            // below, cr is left unchanged.
            var leftFactor = float.MaxValue;

            foreach (var cri in range.SupportedCurrentRanges)
            {
                if (cri < this && leftFactor > (this.Factor - cri.Factor))
                {
                    leftFactor = this.Factor - cri.Factor;
                    cr = cri;
                }
            }
            
            if (cr >= range.MaximumCurrentRange)
                return range.MaximumCurrentRange;

            return cr;
        }

        /// <summary>
        /// Returns the nearest higher CurrentRange defined in the Ranging object.
        /// </summary>
        /// <param name="range">Ranging which defines the current ranges used in the measurement</param>
        /// <returns>Nearest higher CurrentRange</returns>
        public CurrentRange Higher(Ranging range)
        {
            var cr = !range.SupportedCurrentRanges.Contains(this) ? this.Nearest(range.SupportedCurrentRanges) : this;

            if (cr >= range.MaximumCurrentRange)
                return range.MaximumCurrentRange;

            if (cr > this)
                return cr;

            // The differences here are negative because cri is above this. The largest of them is
            // the smallest gap, so the loop picks the lowest supported range above this.
            var rightFactor = float.MinValue;

            foreach (var cri in range.SupportedCurrentRanges)
            { 
                if (cri > this && rightFactor < (this.Factor - cri.Factor))
                {
                    rightFactor = this.Factor - cri.Factor;
                    cr = cri;
                }
            }
            
            if (cr <= range.MinimumCurrentRange)
                return range.MinimumCurrentRange;

            return cr;
        }

        /// <summary>
        /// Returns the nearest CurrentRange object defined in the CurrentRange enumerable list.
        /// </summary>
        /// <param name="ranges">List of CurrentRanges</param>
        /// <returns>CurrentRange from ranges which is closet to this CurrentRanges factor</returns>
        public CurrentRange Nearest(IEnumerable<CurrentRange> ranges)
        {
            var result = Nearest(ranges, this.Factor);
            return result;
        }

        /// <summary>
        /// Returns the nearest CurrentRange object defined in the CurrentRange enumerable list.
        /// </summary>
        /// <param name="ranges">List of CurrentRanges</param>
        /// <param name="factor">CurrentRange factor to test</param>
        /// <returns>CurrentRange from ranges which is closet to factor</returns>
        public static CurrentRange Nearest(IEnumerable<CurrentRange> ranges, float factor)
        {
            float mindist = float.MaxValue, dist;
            // Last() throws InvalidOperationException on an empty sequence. It is also the answer
            // when no range reaches the factor, which is the highest range only if the sequence is
            // sorted ascending.
            CurrentRange result = ranges.Last();

            foreach (var cr in ranges)
            {
                dist = Math.Abs(cr.Factor - factor);
                // A range within 1e-4 of the factor counts as a match whatever its side; otherwise
                // only ranges at or above the factor compete, and the closest of those wins. With
                // factors {1, 10, 100}, factor 5 gives 10 and factor 500 finds none above, so the
                // fallback stays.
                if (dist < 1e-4 || (cr.Factor >= factor && mindist > dist))
                {
                    mindist = dist;
                    result = cr;
                }
            }
            return result;
        }

        public override string ToString()
        {
            return Description;
        }

        public string Format(double current)
        {
            // The value is expressed in units of this range: 250 at factor 100 gives "2.5 100 µA".
            // The format keeps up to five decimals and uses the current culture.
            var value = current / this.Factor;
            return $"{value:.#####}" +" " + this;
        }

        public string Format2(double current)
        {
            return $"" + current + " " + this;
        }

        /// <summary>
        /// The member names are the JSON keys written by ToJsonBag, so renaming one changes the
        /// stored format.
        /// </summary>
        private enum BagKey
        {
            Description,
            Factor,
            CRbyte
        }
    }
}
