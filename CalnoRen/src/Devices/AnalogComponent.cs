using System;
using CalnoRen.Comm;

namespace CalnoRen.Devices
{
    /// <summary>
    /// A DAC or ADC of an instrument: <c>Bits</c> of resolution over <c>VRange</c> volts starting
    /// at <c>Offset</c>, with a gain applied to the converted value.
    /// value = (raw * Resolution + Offset) * Gain.
    /// </summary>
    public class AnalogComponent
    {
        public AnalogComponent() : this(16, 4.096f, -2.048f, 1f, true)
        {
        }

        public AnalogComponent(int bits, float vRange) : this(bits, vRange, -vRange / 2f, 1f, true)
        {
        }

        public AnalogComponent(int bits, float vRange, float offset, float gain, bool bipolar)
        {
            Bits = bits;
            VRange = vRange;
            Offset = offset;
            Gain = gain;
            Bipolar = bipolar;
        }

        public int Bits { get; }
        public float VRange { get; }
        public float Offset { get; }
        public float Gain { get; }
        public bool Bipolar { get; }

        public int MaxRawValue => (1 << Bits) - 1;

        /// <summary>The output range: the values of the lowest and highest raw code.</summary>
        public float MinValue => FromRaw(0);
        public float MaxValue => FromRaw(MaxRawValue);

        /// <summary>Volts per raw step before the gain.</summary>
        public float Resolution => VRange / (1 << Bits);

        /// <summary>Smallest change of the output value.</summary>
        public float StepSize => Resolution * Gain;

        public int ToRaw(float value) => ToRaw(value, false);

        /// <summary>Raw code for a value; clamped to the converter's range unless <paramref name="allowOutOfRange"/>.</summary>
        public int ToRaw(float value, bool allowOutOfRange)
        {
            int raw = (int)Math.Round((value / Gain - Offset) / Resolution);
            if (!allowOutOfRange)
                raw = Math.Max(0, Math.Min(MaxRawValue, raw));
            return raw;
        }

        /// <summary>Number of raw steps for a magnitude measured from zero.</summary>
        public int ToRawBiPolar(float magnitude) => (int)Math.Round(magnitude / Gain / Resolution);

        public float FromRaw(double raw) => FromRaw(raw, true);

        /// <summary>
        /// Value of a raw code: an absolute reading (with the offset) or, without
        /// <paramref name="withOffset"/>, a difference of codes such as a step.
        /// </summary>
        public float FromRaw(double raw, bool withOffset) => (float)(withOffset ? (raw * Resolution + Offset) * Gain : raw * Resolution * Gain);

        /// <summary>A raw reading at either end of the converter is an overload.</summary>
        public ReadingStatus GetStatusFast(int raw) => raw <= 0 || raw >= MaxRawValue ? ReadingStatus.Overload : ReadingStatus.OK;
    }
}
