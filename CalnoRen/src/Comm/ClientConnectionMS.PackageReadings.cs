/*
 * Turns the comma-separated subpackages of a MethodSCRIPT data package into numeric readings with
 * range, status and timing. Each subpackage's first field is a two-character ID, then hex digits,
 * then one prefix letter; any later fields are metadata, each tagged by its first character.
 * FindPackage picks a subpackage by ID and occurrence, GetValueFromSubPackage converts the value
 * field using the shared _varOffset, and the Parse*MetaData helpers fill status, range and timing.
 * The read methods and the EIS parsers route through the private ReadVoltage and ReadCurrent5.
 * Field lengths and range tables come from DeviceCapabilities.
 */
using System;
using System.Linq;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques.Impedance;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionMS : ClientConnection
    {
        /// <summary>
        /// Maps a one-letter prefix to a power-of-ten exponent in steps of 3, from 18 for "T" down
        /// to -18 for "a", with "d" at 0. Matching is case-sensitive, so "M" gives 12 and "m" gives
        /// -6. Any other string, including null or an empty string, throws ArgumentException.
        /// </summary>
        protected int GetSIMagnitude(string si)
        {
            switch (si)
            {
                case "T": return 18;
                case "G": return 15;
                case "M": return 12;
                case "k": return 9;
                case "h": return 6;
                case "D": return 3;
                case "d": return 0;
                case "c": return -3;
                case "m": return -6;
                case "u": return -9;
                case "n": return -12;
                case "p": return -15;
                case "a": return -18;
                default: throw new ArgumentException("Invalid SI unit");
            }
        }

        /// <summary>
        /// Converts the enum ID to its two-character code through GetPckChar, then does the same
        /// occurrence search as the string overload.
        /// </summary>
        internal string FindPackage(MethodScriptDeviceCapabilities.PckIDs pckIDs, string[] subPckContents, int index)
        {
            string pckID = MethodScriptDeviceCapabilities.GetPckChar(pckIDs);
            return FindPackage(pckID, subPckContents, index);
        }
        /// <summary>
        /// Get the subpackage with the specified PCK ID at the given occurrence (1-based)
        /// </summary>
        private string FindPackage(string pckID, string[] subPckContents, int index)
        {
            // Only subpackages whose ID matches advance the counter, so index 2 means the second
            // subpackage with this ID, not the second element of the array. An index of 0 or less
            // never matches and yields null.
            int curIndex = 1;
            foreach (string subPck in subPckContents)
            {
                // A subpackage shorter than two characters makes Substring throw here, so every
                // entry must carry at least an ID.
                if (subPck.Substring(0, 2) == pckID)
                {
                    if (curIndex == index)
                    {
                        return subPck;
                    }
                    curIndex++;
                }
            }
            // Null is the "not found" signal that every reader in this class checks before
            // parsing.
            return null;
        }

        /// <summary>
        /// Returns the first metadata field whose tag character matches the given field kind, or
        /// null if none does. An empty string in the array throws when its first character is read.
        /// </summary>
        internal string FindMetaField(string[] pckContents, MethodScriptDeviceCapabilities.MetaFieldIndex startChar)
        {
            foreach (string subPck in pckContents)
            {
                // The tag character is compared with the enum's integer value written in decimal.
                // A match is therefore only possible when that value is a single digit from 0 to
                // 9.
                if (subPck[0].ToString() == ((int)startChar).ToString())
                {
                    return subPck;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces status only when the split package has metadata after the value field.
        /// Otherwise the caller's status is left as it was.
        /// </summary>
        private void ParseStatus(string[] data, ref ReadingStatus status)
        {
            if (data.Length > 1)
            {
                string[] meta = new string[data.Length - 1];
                for (int i = 1; i < data.Length; i++)
                {
                    meta[i - 1] = data[i];
                }
                status = ParseReadingStatus(meta);
            }
        }
        /// <summary>
        /// Gives the ParseDuration result for the metadata fields, or null when the package holds
        /// only a value field.
        /// </summary>
        private void ParseValue(string[] data, out double? temperature)
        {
            if (data.Length > 1)
            {
                string[] meta = new string[data.Length - 1];
                for (int i = 1; i < data.Length; i++)
                {
                    meta[i - 1] = data[i];
                }
                temperature = ParseDuration(meta);
            }
            else
            {
                temperature = null;
            }
        }
        /// <summary>
        /// Fills status, range, timing and the ParseDuration value from the metadata fields. With
        /// no metadata, status and range keep whatever the caller passed in, while timing becomes
        /// Unknown and the duration value becomes null.
        /// </summary>
        private void ParseCurrentMetaData(string[] data, ref ReadingStatus status, ref CurrentRange range, out TimingStatus timing, out double? temperature)
        {
            if (data.Length > 1)
            {
                // Index 0 is the value field, so it is left out and only metadata fields are
                // searched by FindMetaField.
                string[] meta = new string[data.Length - 1];
                for (int i = 1; i < data.Length; i++)
                {
                    meta[i - 1] = data[i];
                }
                status = ParseReadingStatus(meta);
                range = GetCRFromPckMetaData(meta);
                timing = ParseTimingStatus(meta);
                temperature = ParseDuration(meta);
            }
            else
            {
                // The out parameters must be assigned on this path too, so they get their
                // "unknown" values here.
                timing = TimingStatus.Unknown;
                temperature = null;
            }
        }
        /// <summary>
        /// Works the same way as ParseCurrentMetaData, but looks up the range in the potential
        /// range table.
        /// </summary>
        private void ParsePotentialMetaData(string[] data, ref ReadingStatus status, ref PotentialRange range, out TimingStatus timing, out double? temperature)
        {
            if (data.Length > 1)
            {
                string[] meta = new string[data.Length - 1];
                for (int i = 1; i < data.Length; i++)
                {
                    meta[i - 1] = data[i];
                }
                status = ParseReadingStatus(meta);
                range = GetPRFromPckMetaData(meta);
                timing = ParseTimingStatus(meta);
                temperature = ParseDuration(meta);
            }
            else
            {
                timing = TimingStatus.Unknown;
                temperature = null;
            }
        }


        /// <summary>
        /// Converts an integer from a MethodSCRIPT package to a double value with the specified SI-prefix
        /// </summary>
        /// <param name="length">length of the package</param>
        public bool GetValueFromSubPackage(string pck, int length, out double value, out int rawValue, int factor = 0)
        {
            // These values are what the caller gets back if the package ends in "n".
            value = double.NaN;
            rawValue = int.MaxValue;

            // The expected length comes from DeviceCapabilities.GetLength or the fixed 10 used by
            // the string-ID readers. A mismatch throws instead of returning false.
            if (pck.Length != length)
                throw new Exception("Sub-Package length mismatch");

            // A package ending in "n" is reported as NaN with raw value int.MaxValue. The "n"
            // entry of GetSIMagnitude is therefore never reached through this method.
            if (pck.EndsWith("n"))
                return true;

            // The hex digits sit between the two-character ID and the final prefix letter. For
            // length 10 that is 7 digits, from index 2. The shared _varOffset is subtracted after
            // parsing.
            rawValue = Convert.ToInt32(pck.Substring(2, length - 3), 16) - _varOffset;  //Get VarOffset and convert to Int
            // Worked example: if rawValue is 256, the suffix is "k" (9) and factor is 0, then
            // value = 256 × 10^9. With factor 6, as ReadCurrent5 passes, the exponent becomes 15.
            // Every path that does not throw returns true.
            value = rawValue * Math.Pow(10, GetSIMagnitude(pck.Substring(length - 1, 1)) + factor);

            return true;
        }
        /// <summary>
        /// Same conversion for callers that do not need the offset-corrected integer.
        /// </summary>
        public bool GetValueFromSubPackage(string pck, int length, out double value, int factor = 0)
        {
            int discard;
            return GetValueFromSubPackage(pck, length, out value, out discard, factor);
        }

        /// <summary>
        /// Uses the length registered for this ID in DeviceCapabilities. A missing subpackage
        /// reaches the private overload as null.
        /// </summary>
        internal bool ReadVoltage(MethodScriptDeviceCapabilities.PckIDs pckIDs, string[] data, out VoltageReading reading, ReadingStatus readingStatus, int index)
        {
            string pck = FindPackage(pckIDs, data, index);

            return ReadVoltage(pck, DeviceCapabilities.GetLength(pckIDs), out reading, readingStatus);
        }
        /// <summary>
        /// The string-ID overloads assume a value field exactly 10 characters long. Other lengths
        /// throw inside GetValueFromSubPackage.
        /// </summary>
        internal bool ReadVoltage(string pckID, string[] data, out VoltageReading reading, ReadingStatus readingStatus, int index)
        {
            string pck = FindPackage(pckID, data, index);

            return ReadVoltage(pck, 10, out reading, readingStatus);
        }
        /// <summary>
        /// Here the string is the whole subpackage text, not an ID to search for. No lookup takes
        /// place.
        /// </summary>
        internal bool ReadVoltage(string pckID, out VoltageReading reading, ReadingStatus readingStatus)
        {
            return ReadVoltage(pckID, 10, out reading, readingStatus);
        }
        /// <summary>
        /// Returns false only when the subpackage is missing. Otherwise the result is whatever
        /// GetValueFromSubPackage returns.
        /// </summary>
        private bool ReadVoltage(string pckID2Convert, int length, out VoltageReading reading, ReadingStatus readingStatus)
        {
            if (pckID2Convert != null)
            {
                string[] data = pckID2Convert.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // The range starts at pr1V and is overwritten only if range metadata is present.
                PotentialRange range = new PotentialRange(PotentialRanges.pr1V);
                double value;
                bool b = GetValueFromSubPackage(data[0], length, out value);

                TimingStatus timing;
                double? temperature;
                // readingStatus is a by-value copy, so metadata can replace it for this reading
                // without affecting the caller's variable.
                ParsePotentialMetaData(data, ref readingStatus, ref range, out timing, out temperature);

                reading = new VoltageReading(value, readingStatus, range, timing);
                return b;
            }
            else
            {
                // A missing package still yields a usable reading with pr1V range and Unknown
                // statuses, so callers that ignore the return value do not get null.
                reading = new VoltageReading() { Range = new PotentialRange(PotentialRanges.pr1V), TimingStatus = TimingStatus.Unknown, ReadingStatus = ReadingStatus.Unknown };
                return false;
            }
        }

        /// <summary>
        /// Enum-ID entry point for currents. Its length comes from DeviceCapabilities, just like
        /// the ReadVoltage counterpart.
        /// </summary>
        internal bool ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs pckIDs, string[] data, out CurrentReading reading, ReadingStatus readingStatus, int index)
        {
            string pck = FindPackage(pckIDs, data, index);
            return ReadCurrent5(pck, DeviceCapabilities.GetLength(pckIDs), out reading, readingStatus);
        }
        /// <summary>
        /// Searches by string ID and assumes the fixed 10-character length.
        /// </summary>
        internal bool ReadCurrent2(string pckID, string[] data, out CurrentReading reading, ReadingStatus readingStatus, int index)
        {
            string pck = FindPackage(pckID, data, index);

            return ReadCurrent5(pck, 10, out reading, readingStatus);
        }
        /// <summary>
        /// Treats pckID as the full subpackage text, as the matching ReadVoltage overload does.
        /// </summary>
        internal bool ReadCurrent3(string pckID, out CurrentReading reading, ReadingStatus readingStatus)
        {
            return ReadCurrent5(pckID, 10, out reading, readingStatus);
        }
        /// <summary>
        /// The range default is set before the null check, so a missing package also reports cr1uA.
        /// </summary>
        private bool ReadCurrent5(string pckID2Convert, int length, out CurrentReading reading, ReadingStatus readingStatus)
        {
            CurrentRange range = new CurrentRange(CurrentRanges.cr1uA);

            if (pckID2Convert != null)
            {
                string[] data = pckID2Convert.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                double value;
                // Current values are scaled by an extra factor of 10^6. For example, suffix "d"
                // (0) gives rawValue × 10^6, and "u" (-9) gives rawValue × 10^-3.
                bool b = GetValueFromSubPackage(data[0], length, out value, 6);

                TimingStatus timing;
                double? temperature;
                ParseCurrentMetaData(data, ref readingStatus, ref range, out timing, out temperature);


                reading = new CurrentReading(value, range, readingStatus, timing);
                return b;
            }
            else
            {
                // A missing package yields value 0.0 and keeps the caller's status, unlike the
                // voltage path, which sets it to Unknown.
                reading = new CurrentReading(0.0, range, readingStatus, TimingStatus.Unknown);
                return false;
            }
        }

        /// <summary>
        /// Reads the second character of a two-character status field as one hex nibble. A field of
        /// any other length, or none at all, gives Unknown. A character that is not hex makes
        /// Convert throw.
        /// </summary>
        private ReadingStatus ParseReadingStatus(string[] data)
        {
            string modulMetaData = FindMetaField(data, MethodScriptDeviceCapabilities.MetaFieldIndex.MIN_MAX_BIT);

            if (modulMetaData != null && modulMetaData.Length == 2)
            {
                short mmbit = Convert.ToInt16(modulMetaData.Substring(1, 1), 16);

                // Bits are checked in a fixed order, so when several are set the earlier check
                // wins. Nibble "A" (8 + 2) gives Overload, not OverloadWarning, and "6" (4 + 2)
                // gives Underload.
                if ((mmbit & 4) != 0)
                    return ReadingStatus.Underload;
                else if ((mmbit & 2) != 0)
                    return ReadingStatus.Overload;
                else if ((mmbit & 8) != 0)
                    return ReadingStatus.OverloadWarning;
                else
                    return ReadingStatus.OK;
            }

            return ReadingStatus.Unknown;
        }
        /// <summary>
        /// Uses the same field as ParseReadingStatus but looks only at bit 1. Nibble "3", for
        /// example, gives OverStep here and Overload in ParseReadingStatus.
        /// </summary>
        private TimingStatus ParseTimingStatus(string[] data)
        {
            string modulMetaData = FindMetaField(data, MethodScriptDeviceCapabilities.MetaFieldIndex.MIN_MAX_BIT);

            if (modulMetaData != null && modulMetaData.Length == 2)
            {
                short mmbit = Convert.ToInt16(modulMetaData.Substring(1, 1), 16);
                return (mmbit & 1) == 1 ? TimingStatus.OverStep : TimingStatus.OK;
            }
            return TimingStatus.Unknown;
        }

        /// <summary>
        /// A three-character range field holds two hex digits that index the device's available
        /// current ranges. An index past the end of that collection is not caught here. Without the
        /// field, cr1uA is used. Subclasses may override the lookup.
        /// </summary>
        protected virtual CurrentRange GetCRFromPckMetaData(string[] pckContents)
        {
            string curRangeMetaData = FindMetaField(pckContents, MethodScriptDeviceCapabilities.MetaFieldIndex.ADC_RANGE_BIT);

            //if metadata present
            if (curRangeMetaData != null && curRangeMetaData.Length == 3)
            {
                // Example: field text with "0A" after the tag selects entry 10 of
                // GetAvailableCurrentRanges.
                int index = int.Parse(curRangeMetaData.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                return DeviceCapabilities.GetAvailableCurrentRanges()[index];
            }
            //Default
            return new CurrentRange(CurrentRanges.cr1uA);
        }
        /// <summary>
        /// Same field layout as the current version, but applied to the potential range table.
        /// </summary>
        protected virtual PotentialRange GetPRFromPckMetaData(string[] pckContents)
        {
            string potRangeMetaData = FindMetaField(pckContents, MethodScriptDeviceCapabilities.MetaFieldIndex.ADC_RANGE_BIT);

            //if metadata present
            if (potRangeMetaData != null && potRangeMetaData.Length == 3)
            {
                int index = int.Parse(potRangeMetaData.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                // Only NotImplementedException is caught, and it falls back to the pr1V default.
                // Any other exception from the lookup propagates.
                try
                {
                    return DeviceCapabilities.GetAvailablePotentialRanges()[index];
                }
                catch (NotImplementedException)
                {
                }
            }
            //Default
            return new PotentialRange(PotentialRanges.pr1V);
        }
        /// <summary>
        /// Parses every character after the field tag as an unsigned 16-bit hex number and divides
        /// it by 300. Without the field, null is returned.
        /// </summary>
        internal double? ParseDuration(string[] pckContents)
        {
            string temperatureMetaData = FindMetaField(pckContents, MethodScriptDeviceCapabilities.MetaFieldIndex.ANALOG_STATUS_BIT);
            if (temperatureMetaData != null)
            {
                // Example: hex "12C" is 300, which gives 1.0, and "FFFF" gives 65535 / 300 ≈
                // 218.45. More than four significant hex digits overflow UInt16 and throw.
                return Convert.ToUInt16(temperatureMetaData.Substring(1), 16) / 300.0;
            }
            return null;
        }

        /// <summary>
        /// Falls back to APPLIED_POTENTIAL only when no POTENTIAL_WE_RE subpackage exists, because
        /// ReadVoltage returns false only for a missing package. When the fallback runs, its
        /// reading replaces the first one.
        /// </summary>
        internal bool ReadPotential3(string[] data, out VoltageReading reading, ReadingStatus status)
        {
            return ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE, data, out reading, status, 1)
            || ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL, data, out reading, status, 1);
        }
        internal bool ReadAppliedPotential(string[] data, out VoltageReading reading, ReadingStatus status)
        {
            return ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL, data, out reading, status, 1);
        }

        /// <summary>
        /// Updates an existing reading in place from the first APPLIED_POTENTIAL subpackage. It
        /// returns false and leaves the reading untouched when that subpackage is absent.
        /// </summary>
        internal bool UpdateAppliedPotential(string[] pckContent, ref VoltageReading reading)
        {
            string pck = FindPackage(MethodScriptDeviceCapabilities.PckIDs.APPLIED_POTENTIAL, pckContent, 1);
            if (pck != null)
            {
                string valueField = pck.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];
                // This parses the same hex digits as GetValueFromSubPackage, but without
                // subtracting _varOffset and without SI scaling. The stored value is the plain
                // integer.
                int value = Convert.ToInt32(valueField.Substring(2, valueField.Length - 3), 16);

                // A status already set by the caller is kept. Only Unknown is replaced by the
                // status GetStatusFast derives from the integer.
                if (reading.ReadingStatus == ReadingStatus.Unknown)
                    reading.ReadingStatus = Capabilities.ADCPotential.GetStatusFast(value);

                reading.Value = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Defaults to the first CURRENT subpackage. Pass index to reach later occurrences.
        /// </summary>
        internal bool ReadCurrentById(string[] data, out CurrentReading reading, ReadingStatus readingStatus, int index = 1)
        {
            return ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs.CURRENT, data, out reading, readingStatus, index);
        }
        internal bool ReadCurrentById(string[] data, out CurrentReading reading, ReadingStatus readingStatus, MethodScriptDeviceCapabilities.PckIDs pckIDs, int index)
        {
            return ReadCurrent4(pckIDs, data, out reading, readingStatus, index);
        }
        internal bool ReadAppliedCurrent(string[] data, out CurrentReading reading, ReadingStatus readingStatus)
        {
            return ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT, data, out reading, readingStatus, 1);
        }
        /// <summary>
        /// Reads the second CURRENT_FORWARD subpackage, not the first.
        /// </summary>
        internal bool ReadForwardCurrent(string[] data, out CurrentReading reading, ReadingStatus readingStatus)
        {
            return ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs.CURRENT_FORWARD, data, out reading, readingStatus, 2);
        }
        /// <summary>
        /// Reads the third CURRENT_REVERSE subpackage.
        /// </summary>
        internal bool ReadReverseCurrent(string[] data, out CurrentReading reading, ReadingStatus readingStatus)
        {
            return ReadCurrent4(MethodScriptDeviceCapabilities.PckIDs.CURRENT_REVERSE, data, out reading, readingStatus, 3);
        }

        /// <summary>
        /// Extracts one impedance data point: frequency, real and imaginary parts, optional time
        /// and sampling rate, AC/DC current, and AC/DC potential. The ZREAL metadata provides the
        /// current range and status, and the ZIMAG metadata provides the potential range and
        /// status. These are then stamped onto the secondary readings.
        /// </summary>
        internal bool ParseEisReadings(string[] data, out double frequency, out double zreal, out double zimag, out CurrentRange crzRange, out ReadingStatus crzReadingStatus, out PotentialRange prange, out ReadingStatus precrl, out double time, out double samplingRateTDD, out CalnoRen.Data.CurrentReading crzCurrent, out CalnoRen.Data.CurrentReading crDC, out IDataValue dataRange, out IDataValue drDC, bool summaryPackage)
        {
            zreal = 0;
            zimag = 0; frequency = 0; crzRange = new CurrentRange(CurrentRanges.cr1uA);
            prange = new PotentialRange(PotentialRanges.pr1V);
            // Both statuses start as the integer -1 cast to ReadingStatus. They stay at that value
            // if the corresponding value field carries no metadata.
            crzReadingStatus = (ReadingStatus)(-1); precrl = (ReadingStatus)(-1);
            time = double.NaN; samplingRateTDD = double.NaN;
            crDC = new CurrentReading(0.0, crzRange, crzReadingStatus, TimingStatus.Unknown);
            crzCurrent = new CurrentReading(0.0, crzRange, crzReadingStatus, TimingStatus.Unknown);
            // The potential outputs stay NaN GenericValues unless the matching subpackage is found
            // further down.
            drDC = new GenericValue(double.NaN);
            dataRange = new GenericValue(double.NaN);

            // Parse for data package and DAC range
            string freqStr = FindPackage(MethodScriptDeviceCapabilities.PckIDs.CELL_FREQUENCY, data, 1);
            string zrealStr = FindPackage(MethodScriptDeviceCapabilities.PckIDs.ZREAL, data, 1);
            string zimagStr = FindPackage(MethodScriptDeviceCapabilities.PckIDs.ZIMAG, data, 1);

            // Real and imaginary parts are mandatory. Frequency is mandatory only for non-summary
            // packages. This is the only place the method returns false, because every later
            // GetValueFromSubPackage call returns true or throws.
            if (string.IsNullOrEmpty(zrealStr) || string.IsNullOrEmpty(zimagStr) || (!summaryPackage && string.IsNullOrEmpty(freqStr)))
                return false;

            bool result = true;

            // For summary packages, frequency is left at 0.
            if (!summaryPackage)
                result &= GetValueFromSubPackage(freqStr, DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.CELL_FREQUENCY), out frequency);


            //Parse the meta data of each reading


            string[] zrealSplit = zrealStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            result &= GetValueFromSubPackage(zrealSplit[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.ZREAL), out zreal);


            string[] zimagSplit = zimagStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            result &= GetValueFromSubPackage(zimagSplit[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.ZIMAG), out zimag);


            // The discarded outputs are the timing and duration values. Only status and range are
            // used for the EIS outputs.
            ParseCurrentMetaData(zrealSplit, ref crzReadingStatus, ref crzRange, out _, out _);
            ParsePotentialMetaData(zimagSplit, ref precrl, ref prange, out _, out _);

            // Time and sampling rate are optional. When their subpackages are absent, they stay
            // NaN and do not affect the result.
            string timeStr = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.TIME, data, 1);
            if (!string.IsNullOrEmpty(timeStr))
                result &= GetValueFromSubPackage(timeStr, DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.CELL_FREQUENCY), out time);

            string samplingRateTDDStr = FindPackage(MethodScriptDeviceCapabilities.PckIDs.SAMPLING_RATE_TDD, data, 1);
            if (!string.IsNullOrEmpty(samplingRateTDDStr))
                result &= GetValueFromSubPackage(samplingRateTDDStr, DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.SAMPLING_RATE_TDD), out samplingRateTDD);

            // The AC current is read with the ZREAL status, and then its range and status are
            // overwritten with the ZREAL metadata, whatever its own metadata said.
            bool res = ReadCurrentById(data, out crzCurrent, crzReadingStatus, MethodScriptDeviceCapabilities.PckIDs.CURRENT_EIS_AC, 1);
            if (res)
            {
                crzCurrent.CurrentRange = crzRange;
                crzCurrent.ReadingStatus = crzReadingStatus;
            }
            else
                crzCurrent = new CurrentReading(0.0, crzRange, crzReadingStatus, TimingStatus.Unknown);

            res = ReadCurrentById(data, out crDC, crzReadingStatus, MethodScriptDeviceCapabilities.PckIDs.CURRENT_EIS_DC, 1);
            if (res)
            {
                // The DC value is multiplied by the ZREAL current range's Factor, and a new
                // reading is built with that range and status.
                crDC = new CurrentReading(crDC.Value * crzRange.Factor, crzRange, crzReadingStatus, TimingStatus.Unknown);
            }
            else
                crDC = new CurrentReading(0.0, crzRange, crzReadingStatus, TimingStatus.Unknown);

            // The AC and DC potentials replace the NaN defaults only when found. Both take the
            // ZIMAG range and status.
            if (ReadPotential2(data, out VoltageReading prInAC, precrl, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_EIS_AC, 1))
            {
                prInAC.Range = prange;
                prInAC.ReadingStatus = precrl;
                dataRange = prInAC;
            }

            if (ReadPotential2(data, out VoltageReading prInDC, precrl, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_EIS_DC, 1))
            {
                prInDC.Range = prange;
                prInDC.ReadingStatus = precrl;
                drDC = prInDC;
            }
            return result;
        }


        /// <summary>
        /// Runs ParseEisReadings for the main channel, then detects which secondary channel is
        /// present and fills the secondary values, range and readings for it. In every mode, the
        /// real and imaginary values of the secondary channel land in senseVsSense2Potential and
        /// bipotReVsSense2Potential.
        /// </summary>
        internal bool ParseDualEisReadings(string[] data, out DualEISModes drMode, out double frequency, out double zreal, out double zimag, out double senseVsSense2Potential, out double bipotReVsSense2Potential, out CurrentRange I_AC_CURR_RANGE, out ReadingStatus I_AC_CURR_STATUS, out PotentialRange AdcPotentialRange, out ReadingStatus MinMaxStatus, out IRange drRange, out ReadingStatus CROverloadStatus, out double time, out double SR_TDD, out CalnoRen.Data.CurrentReading I_AC_CURR, out CalnoRen.Data.CurrentReading I_DC_CURR, out IDataValue acPotential, out IDataValue dcPotential, out IDataValue I_AC_POT, out IDataValue I_DC_POT, bool summaryPackage)
        {

            // The base result is kept and combined with the secondary parse, so a failed base
            // parse still lets the secondary outputs be set up, but it makes the method return
            // false.
            bool result = ParseEisReadings(data, out frequency, out zreal, out zimag, out I_AC_CURR_RANGE, out I_AC_CURR_STATUS, out AdcPotentialRange, out MinMaxStatus, out time, out SR_TDD, out I_AC_CURR, out I_DC_CURR, out acPotential, out dcPotential, summaryPackage);
            string[] subpackageSplit;
            bipotReVsSense2Potential = senseVsSense2Potential = double.NaN;
            drRange = null;
            I_DC_POT = null;
            I_AC_POT = null;
            CROverloadStatus = ReadingStatus.Unknown;
            drMode = DualEISModes.Bipot;
            //find dual package
            string subpackage = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.BIPOT_ZREAL, data, 1);
            // The secondary mode is chosen by the first ID found in this order: BIPOT_ZREAL,
            // REVSE2_ZREAL, SEVSE2_ZREAL. The default Bipot is kept only when BIPOT_ZREAL exists.
            if (string.IsNullOrEmpty(subpackage))
            {
                subpackage = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.REVSE2_ZREAL, data, 1);
                if (!string.IsNullOrEmpty(subpackage))
                    drMode = DualEISModes.ReferenceVersusSense2;

                else
                {
                    // If none of the three IDs is present, false is returned. The outputs stay at
                    // the NaN, null and Unknown values set above.
                    subpackage = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.SEVSE2_ZREAL, data, 1);
                    if (!string.IsNullOrEmpty(subpackage))
                        drMode = DualEISModes.SenseWorkingElectrodeVsSense2;

                    else
                        return false; //fail because there is no subpackage
                }
            }

            subpackageSplit = subpackage.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            ReadingStatus dualStatus = ReadingStatus.Unknown;
            CurrentRange dualCurrentRange = null;
            PotentialRange dualPotentialRange = null;

            // drMode can only hold the three values assigned above, so the default branch is not
            // reached from this method.
            switch (drMode)
            {
                case DualEISModes.Bipot:
                    result &= GetValueFromSubPackage(subpackageSplit[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.BIPOT_ZREAL), out senseVsSense2Potential);
                    string[] extraprefix2 = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.BIPOT_ZIMAG, data, 1)?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    result &= (extraprefix2 != null);
                    // result already includes the base EIS outcome, so either a missing imaginary
                    // subpackage or a failed base parse stops here. That leaves
                    // bipotReVsSense2Potential NaN, drRange and both readings null, and
                    // CROverloadStatus Unknown.
                    if (!result)
                        break;
                    result &= GetValueFromSubPackage(extraprefix2[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.BIPOT_ZIMAG), out bipotReVsSense2Potential);
                    // In Bipot mode, the real part's current metadata gives CROverloadStatus and
                    // drRange. The imaginary part's status goes to dualStatus. If there is no
                    // range metadata, drRange stays null.
                    ParseCurrentMetaData(subpackageSplit, ref CROverloadStatus, ref dualCurrentRange, out _, out _);
                    ParsePotentialMetaData(extraprefix2, ref dualStatus, ref dualPotentialRange, out _, out _);
                    drRange = dualCurrentRange;

                    // Return values are ignored. A missing subpackage still yields a 0.0 reading
                    // with cr1uA range, so I_AC_POT and I_DC_POT are never null on this path.
                    ReadCurrentById(data, out CurrentReading higherie_intCurrent_ac, dualStatus, MethodScriptDeviceCapabilities.PckIDs.BIPOT_CURRENT_EIS_AC, 1);
                    I_AC_POT = higherie_intCurrent_ac;
                    ReadCurrentById(data, out CurrentReading higherie_intCurrent_DC, dualStatus, MethodScriptDeviceCapabilities.PckIDs.BIPOT_CURRENT_EIS_DC, 1);
                    // The DC reading is given the AC reading's range and the overload status,
                    // replacing its own metadata.
                    higherie_intCurrent_DC.CurrentRange = higherie_intCurrent_ac.CurrentRange;
                    higherie_intCurrent_DC.ReadingStatus = CROverloadStatus;
                    I_DC_POT = higherie_intCurrent_DC;
                    break;
                case DualEISModes.ReferenceVersusSense2:
                    result &= GetValueFromSubPackage(subpackageSplit[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.REVSE2_ZREAL), out senseVsSense2Potential);
                    string[] extraprefix3 = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.REVSE2_ZIMAG, data, 1)?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    result &= (extraprefix3 != null);
                    if (!result)
                        break;
                    result &= GetValueFromSubPackage(extraprefix3[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.REVSE2_ZIMAG), out bipotReVsSense2Potential);
                    // The statuses swap roles compared with Bipot: the real part's status goes to
                    // dualStatus, and the imaginary part's potential status becomes
                    // CROverloadStatus. drRange takes the potential range.
                    ParseCurrentMetaData(subpackageSplit, ref dualStatus, ref dualCurrentRange, out _, out _);
                    ParsePotentialMetaData(extraprefix3, ref CROverloadStatus, ref dualPotentialRange, out _, out _);
                    drRange = dualPotentialRange;

                    // Missing potential subpackages still produce default readings from
                    // ReadVoltage, so these outputs are non-null after this case.
                    ReadPotential2(data, out VoltageReading prInAC, dualStatus, MethodScriptDeviceCapabilities.PckIDs.REVSE2_POTENTIAL_EIS_AC, 1);
                    I_AC_POT = prInAC;
                    ReadPotential2(data, out VoltageReading prInDC, dualStatus, MethodScriptDeviceCapabilities.PckIDs.REVSE2_POTENTIAL_EIS_DC, 1);
                    // Only the DC reading is forced to the secondary potential range and overload
                    // status. The AC reading keeps what its own metadata gave.
                    prInDC.Range = dualPotentialRange;
                    prInDC.ReadingStatus = CROverloadStatus;
                    I_DC_POT = prInDC;
                    break;
                case DualEISModes.SenseWorkingElectrodeVsSense2:
                    result &= GetValueFromSubPackage(subpackageSplit[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.SEVSE2_ZREAL), out senseVsSense2Potential);
                    string[] extraPrefix4 = FindPackage(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.SEVSE2_ZIMAG, data, 1)?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    result &= (extraPrefix4 != null);
                    if (!result)
                        break;
                    result &= GetValueFromSubPackage(extraPrefix4[0], DeviceCapabilities.GetLength(MethodScriptDeviceCapabilities.PckIDs.SEVSE2_ZIMAG), out bipotReVsSense2Potential);
                    // Same status and range mapping as the ReferenceVersusSense2 case, but with
                    // the SEVSE2 IDs.
                    ParseCurrentMetaData(subpackageSplit, ref dualStatus, ref dualCurrentRange, out _, out _);
                    ParsePotentialMetaData(extraPrefix4, ref CROverloadStatus, ref dualPotentialRange, out _, out _);
                    drRange = dualPotentialRange;

                    ReadPotential2(data, out VoltageReading prInAC1, dualStatus, MethodScriptDeviceCapabilities.PckIDs.SEVSE2_POTENTIAL_EIS_AC, 1);
                    I_AC_POT = prInAC1;
                    ReadPotential2(data, out VoltageReading prInDC1, dualStatus, MethodScriptDeviceCapabilities.PckIDs.SEVSE2_POTENTIAL_EIS_DC, 1);
                    prInDC1.Range = dualPotentialRange;
                    prInDC1.ReadingStatus = CROverloadStatus;
                    I_DC_POT = prInDC1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(drMode), drMode, null);
            }
            return result;
        }


        /// <summary>
        /// Both reads always run, because the results are combined after both calls rather than
        /// with a short-circuit. Both outputs are therefore always assigned, and true means both
        /// TDD subpackages were present.
        /// </summary>
        internal bool ReadTddReadings(string[] data, out CalnoRen.Data.CurrentReading tddCurrent, out VoltageReading tddPotential)
        {
            bool result = ReadCurrentById(data, out tddCurrent, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.CURRENT_EIS_TDD, 1);
            bool result1 = ReadPotential2(data, out tddPotential, ReadingStatus.Unknown, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_EIS_TDD, 1);
            result &= result1;
            return result;
        }

        /// <summary>
        /// Thin enum-ID wrapper, so EIS code reads potentials with the registered field length and
        /// a chosen occurrence.
        /// </summary>
        internal bool ReadPotential2(string[] data, out VoltageReading reading, ReadingStatus readingStatus, MethodScriptDeviceCapabilities.PckIDs pckIDs, int index)
        {
            return ReadVoltage(pckIDs, data, out reading, readingStatus, index);
        }
        /// <summary>
        /// Each of these wrappers reads the first subpackage of its fixed potential ID.
        /// </summary>
        internal bool ReadWeCePotential(string[] data, out VoltageReading reading, ReadingStatus readingstatus)
        {
            return ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_CE, data, out reading, readingstatus, 1);
        }
        internal bool ReadSeSe2Potential(string[] data, out VoltageReading reading, ReadingStatus readingstatus)
        {
            return ReadVoltage(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_SE_SE2, data, out reading, readingstatus, 1);
        }
    }
}
