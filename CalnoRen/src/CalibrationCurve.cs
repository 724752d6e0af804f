using System;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen
{
    /// <summary>
    /// Represents a standard calibration curve.
    /// </summary>
    public class CalibrationCurve : Curve
    {
        /// <summary>
        /// The y-intercept of the regression line
        /// </summary>
        public readonly float Offset;
        /// <summary>
        /// The regression slope
        /// </summary>
        public readonly float Slope;
        /// <summary>
        /// The correlation coefficient
        /// </summary>
        public readonly float CorrCoef;

        /// <summary>
        /// Calibration curve constructor.
        /// </summary>
        /// <param name="signalUnit">unit of the y-axis.</param>
        /// <param name="concentrationUnit">unit of the x-axis.</param>
        /// <param name="i">array of the signal</param>
        /// <param name="conc">array of the concentration</param>
        public CalibrationCurve(Unit signalUnit, Unit concentrationUnit, float[] i, float[] conc) : base(new DataArray("Conc", concentrationUnit, DataArrayType.Concentration), new DataArray("Signal", signalUnit, DataArrayType.Signal), "Measurement", true)
        {
            // conc must hold at least i.Length values or indexing throws. Any extra conc values
            // are ignored.
            for (int a = 0; a < i.Length; a++)
            {
                this.XAxisDataArray.Add(new GenericValue(conc[a]));
                this.YAxisDataArray.Add(new GenericValue(i[a]));
            }
            // The readonly fields can only be set here in the constructor, so LLS must run after
            // all points are added.
            this.LLS(out Offset, out Slope, out CorrCoef);
        }
        /// <summary>
        /// Determines the concentration ofan unknown using the calibration curve
        /// </summary>
        /// <param name="i">The signal value from the method</param>
        /// <returns>The concentration of the unkown</returns>
        public float CalculateConcentration(float i)
        {
            // Inverts signal = Offset + Slope * conc. For example, Offset 0.5, Slope 2 and signal
            // 4.5 give (4.5 - 0.5) / 2 = 2. A zero Slope yields infinity or NaN rather than an
            // exception.
            float concentration = ((i - Offset) / Slope);
            return concentration;
        }
        /// <summary>
        /// Determines the concentration of an unknown using the calibration curve
        /// </summary>
        /// <param name="m">The measurement method used to measure the unknown sample</param>
        /// <param name="c">The measured curve of the sample</param>
        /// <returns>The concentration of the unknown sample</returns>
        public float CalculateConcentration( ICalibrationMethod m, Curve c)
        {
            float signal;
            // Both axes must match this curve's units before any signal is derived. Otherwise an
            // exception is thrown.
            if (!this.YUnit.Equals(c.YUnit))
            {
                throw new System.Exception("Units do not match");
            }
            else if (!this.XUnit.Equals(c.XUnit))
            {
                throw new System.Exception("Units do no match");
            }
            signal = m.CalculateSignal(c);
            float concentration = CalculateConcentration(signal);
            return concentration;
        }
    }
}
