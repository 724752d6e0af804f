using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CalnoRen.Devices;

namespace CalnoRen
{
    /// <summary>
    /// A method encoded for an instrument that takes a parameter block instead of a script.
    /// The block is a set of named fields, each a few bytes; a field is named by its byte
    /// position (revision 0), by its name, or by a member of one of the parameter enums.
    /// The text form is one "name=HEX" line per field; the checksum is the sum of all field bytes.
    /// </summary>
    public abstract class EncodedMethod
    {
        private readonly SortedDictionary<string, byte[]> fields = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);

        protected EncodedMethod()
        {
        }

        protected EncodedMethod(DeviceCapabilities capabilities)
        {
            Capabilities = capabilities;
        }

        /// <summary>
        /// The instrument the method is encoded for (null for a block read back from text).
        /// </summary>
        public DeviceCapabilities Capabilities { get; }

        /// <summary>Option flags of the block.</summary>
        public ushort options
        {
            get => (ushort)GetUInt32("options", 0);
            set => SetInt16("options", value);
        }

        /// <summary>Time unit, in seconds, of the values written with SetTimeCon.</summary>
        public float ADTimingUnit { get; set; } = 0.0001f;

        public virtual bool SendDataDuringMeasurement => false;

        public virtual string DeviceFileName => HasParam("ResultTitle") ? Encoding.UTF8.GetString(fields["ResultTitle"]) : string.Empty;

        public virtual void OverrideFileName(string fileName) => Set("ResultTitle", fileName);

        public virtual ushort checksum()
        {
            int sum = 0;
            foreach (var bytes in fields.Values)
                foreach (byte b in bytes)
                    sum += b;
            return (ushort)sum;
        }

        private static string Key(object key)
        {
            switch (key)
            {
                case int position:
                    return "@" + position.ToString("D3", CultureInfo.InvariantCulture);
                case Enum e:
                    return e.ToString();
                default:
                    return Convert.ToString(key, CultureInfo.InvariantCulture);
            }
        }

        private void Put(object key, long value, int size)
        {
            var bytes = new byte[size];
            for (int i = 0; i < size; i++)
                bytes[i] = (byte)(value >> (8 * (size - 1 - i)));
            fields[Key(key)] = bytes;
        }

        private long Read(object key, long defaultValue)
        {
            if (!fields.TryGetValue(Key(key), out byte[] bytes))
                return defaultValue;
            long value = 0;
            foreach (byte b in bytes)
                value = (value << 8) | b;
            return value;
        }

        public byte this[int position]
        {
            get => (byte)Read(position, 0);
            set => Put(position, value, 1);
        }

        public bool HasParam(object key) => fields.ContainsKey(Key(key));
        public byte GetInt8(object key, byte defaultValue) => (byte)Read(key, defaultValue);
        public uint GetUInt32(object key, uint defaultValue) => (uint)Read(key, defaultValue);

        public void Set(object key, string text) => fields[Key(key)] = Encoding.UTF8.GetBytes(text ?? string.Empty);
        public void SetInt8(object key, byte value) => Put(key, value, 1);
        public void SetInt16(object key, int value) => Put(key, value, 2);
        public void SetInt16BE(object key, int value) => Put(key, value, 2);
        public void SetInt16LE(object key, int value) => Put(key, ((value & 0xFF) << 8) | ((value >> 8) & 0xFF), 2);
        public void SetInt32(object key, int value) => Put(key, value, 4);
        public void SetUInt32(object key, uint value) => Put(key, value, 4);

        /// <summary>Sets the bits of <paramref name="mask"/> in the 16-bit flag word at <paramref name="key"/>.</summary>
        public void SetBool(object key, int mask) => Put(key, Read(key, 0) | (ushort)mask, 2);

        /// <summary>A one-byte flag, 1 when set.</summary>
        public void SetBool(object key, bool value) => Put(key, value ? 1 : 0, 1);

        /// <summary>A potential in V as the raw code of the instrument's potential DAC.</summary>
        public void SetAnalog(object key, float volts)
        {
            if (Capabilities?.DACPotential != null)
                Put(key, Capabilities.DACPotential.ToRaw(volts, true), 2);
            else
                Put(key, BitConverter.SingleToInt32Bits(volts), 4);
        }

        /// <summary>A potential difference in V as a signed number of DAC steps.</summary>
        public void SetAnalogDiff(object key, float volts)
        {
            if (Capabilities?.DACPotential != null)
                Put(key, Math.Sign(volts) * Capabilities.DACPotential.ToRawBiPolar(Math.Abs(volts)), 2);
            else
                Put(key, BitConverter.SingleToInt32Bits(volts), 4);
        }

        /// <summary>A time in s as milliseconds (32 bits).</summary>
        public void SetTime(object key, float seconds) => Put(key, (long)Math.Round(seconds * 1000.0), 4);

        /// <summary>A time in s as tenths of a second (16 bits).</summary>
        public void SetTime2(object key, float seconds) => Put(key, (long)Math.Round(seconds * 10.0), 2);

        /// <summary>A time in s as a count of <see cref="ADTimingUnit"/> (32 bits); returns the count written.</summary>
        public uint SetTimeCon(object key, float seconds)
        {
            uint count = (uint)Math.Round(seconds / ADTimingUnit);
            Put(key, count, 4);
            return count;
        }

        public void SetCurrentRange(object key, CurrentRange range) => Put(key, range.CRbyte, 1);

        /// <summary>Overrides are "name=value" lines; each becomes a text field "override:name".</summary>
        public void SetOverrides(string overrides)
        {
            foreach (string line in (overrides ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    Set("override:" + line.Substring(0, i).Trim(), line.Substring(i + 1).Trim());
            }
        }

        public override string ToString() =>
            string.Join("\n", fields.Select(f => f.Key + "=" + string.Concat(f.Value.Select(b => b.ToString("X2")))));

        /// <summary>
        /// Reads the text form back into a block.
        /// </summary>
        public static EncodedMethod FromString(string text)
        {
            var method = new EncodedMethodV1(null);
            foreach (string line in (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = line.IndexOf('=');
                if (i <= 0)
                    continue;
                string hex = line.Substring(i + 1).Trim();
                var bytes = new byte[hex.Length / 2];
                for (int b = 0; b < bytes.Length; b++)
                    bytes[b] = byte.Parse(hex.Substring(2 * b, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                method.fields[line.Substring(0, i)] = bytes;
            }
            return method;
        }
    }

    /// <summary>Parameter block revision 0: fields named by byte position.</summary>
    public class EncodedMethodV0 : EncodedMethod
    {
        public EncodedMethodV0(DeviceCapabilities capabilities) : base(capabilities)
        {
        }
    }

    /// <summary>Parameter block revision 1: fields named by name.</summary>
    public class EncodedMethodV1 : EncodedMethod
    {
        public EncodedMethodV1(DeviceCapabilities capabilities) : base(capabilities)
        {
        }

        public const ushort StatusOptionMeasureForward = 0x0010;

        public const int POS_BEGIN_POT = 0x1c + 0, POS_DELTA_POT = 0x1c + 2, POS_Estart = 0x1c + 4, POS_Estop = 0x1c + 6,
            POS_STEP_TIME = 0x1c + 8, POS_NCCyclesIn = 0x1c + 12, POS_FAST_IV = 0x1c + 13, POS_SHORT_NCCyclesPreConditioning = 0x1c + 15,
            POS_SHORT_DACAVERAGED = 0x1c + 16, POS_ADCHANNEL = 0x1c + 36, POS_PS3_FILTER = 0x1c + 37, POS_PG_ADJUST = 0x1c + 38,
            POS_ADC_SINC_FILTER_LEVEL = 0x1c + 39, POS_PS4_FLAGS = 0x1c + 40, POS_BIPOTPOTENTIAL_OFFSET = 0x1c + 41;

        public enum Index
        {
            ADCRangeEquivalent, CellDAC, EPulse, EStep, IRange, NPoints, TEOn, TScan, hwi1filt, hwqfilt, preRCFilt
        }
    }

    // Parameter names of the revision 1 block, as the technique encoders name them.
    internal enum MethodID_Paramater
    {
        AD_CHANNEL, E_CONT_POS, E_DEC2_PERIOD, E_DEC_POS, E_STEP4_PERIOD, E_STEP_NEG, E_STEP_POS, NPOINTS, PSENS3_TCELL, PSENS4_IDQ_DRIFT1, PSENS4_ZGLOBAL_ACC, STEP_PERIOD
    }

    internal enum MethodFieldName
    {
        BoostRange, EIS_BeginCurrent, EIS_BeginPotential, EIS_ConditioningPotential, EIS_ConditioningTime, EIS_DepositionPotential, EIS_DepositionTime,
        EIS_Freq_Exponent, EIS_Freq_Manissa0_15, EIS_GEquilTime, EIS_Overrides, EIS_extravalueMsk, InitialRange, LimitedRange, MDAC, MaxCurrRange,
        MaxLimitRange, MinLimitRange, NEquilSines, PGASet, StartPotential, StartPotentialRange
    }

    internal enum StatPar
    {
        DirectETimingMode, ExtraValueMask, FinalPotential, HighSpeedResponseTime, HighSpeedResponseTimePoly, InitialPotential, LowSpeedResponseTime,
        MaxNrOfPoints, Nr_of_If_Samp, SWV_PotAmplitude, SWV_PulseMeasDelay, SWV_PulseTime, SWV_PulseTimeP, SWV_Time, Ton, U_RespTime
    }

    internal enum Cmd
    {
        AD_INTERVAL, E_BEGIN, E_ONE_SCAN_INCR, IE_RANGE, N_POINTS, SAMP_FREQ_OR_FILTER_LIMIT, SCALE_IE_OR_E, SCAN_TIME
    }

    internal static class MethodGroups
    {
        internal enum options32
        {
            cell_ranges, channel_i, current_range_h, current_ranges, eAmplitude, eBegin, pulseCount, pulseTime, timePeriod
        }
    }
}
