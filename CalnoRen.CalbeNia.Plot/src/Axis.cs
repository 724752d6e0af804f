/*
 * Models one plot axis: a range between two edges, a direction, a unit, and a unit prefix picked
 * from the larger edge magnitude, plus the label text built from them. Two parallel range models
 * share Direction and the single _CurrentPrefix. The legacy one holds raw _close/_far behind
 * Close, Far, Min, Max and Unit, and the newer one holds ordered Min2/Max2 behind Close2, Far2 and
 * Unit2. Whichever of EnlargeFactor or EnlargeFactor2 ran last decides the prefix that Label and
 * Format2 print. The constructor calls SetAxisValues, which orders the edges, stores Direction and
 * picks the prefix; SmartScale2 can later round Min2/Max2 outward onto fixed steps of a power of
 * ten.
 */
using System;
using CalnoRen.Plottables;
using static CalnoRen.Plottables.EISData;
using CalnoRen.Units;

namespace CalnoRen.CalbeNia.Plot
{

    public class Axis
    {
        /// <summary>
        /// Horizontal and Vertical share the values of Bottom and Left, so comparisons cannot tell
        /// them apart, and IsHorizontal is true for Horizontal.
        /// </summary>
        public enum enumAxisOrientation
        {
            Left, Bottom, Right, Top,
            // The names the app gives a single axis of a small plot.
            Horizontal = Bottom, Vertical = Left
        }

        /// <summary>
        /// Stays Other unless ImpAxisType is set; Other is not a listed case in GetImpAxisLabel, so
        /// it yields an empty label.
        /// </summary>
        private EISValueType _Type = EISValueType.Other;
        /// <summary>
        /// Affects only which label form Label and GetLabel build, through IsHorizontal.
        /// </summary>
        internal enumAxisOrientation AxisOrientation;
        private bool UseAutoScaling;
        public bool UseSmartScaling;
        /// <summary>
        /// SmartRound walks this table in order and SmartScale2 scales magnitudes into the range 0
        /// to 1 before the lookup, so the steps must stay ascending with 0 first and 1 last.
        /// </summary>
        private double[] SmartScales;

        /// <summary>
        /// defines, if the axis is inverted
        /// </summary>
        public CurveDirection Direction;
        /// <summary>
        /// When true, legacy Close and Far return the smaller and larger raw edge whatever order
        /// _close and _far hold; Close2 and Far2 ignore it.
        /// </summary>
        private bool _notInverted;


        private Unit _Unit;
        /// <summary>
        /// Written by both EnlargeFactor and EnlargeFactor2, so it reflects whichever of Unit/Unit2
        /// or the edge setters ran last.
        /// </summary>
        private Prefix _CurrentPrefix;
        /// <summary>
        /// Raw legacy edges in the order given to the constructor; reading Close can rewrite _far.
        /// </summary>
        private double _close;
        private double _far;
        private double _Max;

        /// <summary>
        /// An axis of the given unit and direction from close to far. SmartScale2 rounds edges to
        /// the steps 0.1, 0.2, 0.25, 0.4, 0.5, 0.6, 0.75, 0.8 and 1 of a power of ten.
        /// </summary>
        public Axis(Unit unit, CurveDirection direction, float close, float far, enumAxisOrientation orientation, bool useAutoScaling)
        {
            SmartScales = new double[] { 0, 0.1, 0.2, 0.25, 0.4, 0.5, 0.6, 0.75, 0.8, 1 };
            AxisOrientation = orientation;
            UseAutoScaling = useAutoScaling;
            _Unit = unit;
            _close = close;
            _far = far;
            // Assigned to the field, not through the Unit2 setter, because the setter would run
            // EnlargeFactor2 on edges not yet set; it must still precede SetAxisValues, whose
            // EnlargeFactor2 calls Unit2.GetPrefix.
            _Unit2 = unit;
            // The edges end up stored twice, raw in _close/_far and ordered in Min2/Max2, but only
            // EnlargeFactor2 runs here, so the prefix comes from Unit2.
            SetAxisValues(close, far, direction);
        }

        [Obsolete("Axis.ToString() is deprecated, use Axis.ShortDescription instead. Delete this method when it is no longer being used!")]
        public override string ToString() { return Unit.ToString(CurrentPrefix); }

        private string ShortDescription { get { return Unit2.ToString(CurrentPrefix); } }


        [Obsolete("Axis.GetLabel() is deprecated, use Axis.Label instead. Delete this method when it is no longer being used!")]
        private string GetLabel()
        {
            // Legacy twin of Label, built from Unit instead of Unit2.
            if (IsHorizontal)
            {
                if (Unit.Quantity == string.Empty) return ToString();

                return Unit.Quantity + " / " + ToString();
            }
            else
            {
                return Unit.ToLongString(CurrentPrefix);
            }
        }

        public string Label
        {
            get
            {
                // Horizontal axes get the quantity, a slash and the short unit text, falling back
                // to the short text alone when Quantity is empty; vertical axes get the long unit
                // text. Both use the current prefix.
                if (IsHorizontal)
                {
                    if (Unit2.Quantity == string.Empty) return this.ShortDescription;

                    return Unit2.Quantity + " / " + ShortDescription;

                }
                else
                {
                    return Unit2.ToLongString(CurrentPrefix);
                }

            }
        }

        [Obsolete("Axis.ToLongString() is deprecated, use Axis.LongDescription instead. Delete this method when it is no longer being used!")]
        private string ToLongString()
        {
            return Unit.ToLongString(CurrentPrefix);
        }

        private string LongDescription
        {
            get
            {
                return Unit2.ToLongString(CurrentPrefix);
            }
        }



        public EISValueType ImpAxisType { get { return _Type; } set { _Type = value; } }

        /// <summary>
        /// The unit text here is fixed inside each string and does not depend on Unit2 or the
        /// current prefix.
        /// </summary>
        public string GetImpAxisLabel()
        {
            string label = string.Empty;
            switch (ImpAxisType)
            {
                case EISValueType.MinPhase:
                    label = "phase angle (°)";
                    break;
                case EISValueType.Time:
                    label = "time (s)";
                    break;
                case EISValueType.Point:
                    label = "point";
                    break;
                case EISValueType.Freq:
                    label = "frequency (Hz)";
                    break;
                case EISValueType.YConcentration:
                    label = "conc. of B (mol/l)";
                    break;
                case EISValueType.YRadial:
                    label = "sqrt(Yre²+Yim²) (1/Ohm)";
                    break;
                // E_real and E_imag share one label, as do Z_Mag and Z below.
                case EISValueType.E_real:
                    label = "E (V)";
                    break;
                case EISValueType.E_imag:
                    label = "E (V)";
                    break;
                case EISValueType.Z_Mag:
                    label = "Z (Ohm)";
                    break;
                case EISValueType.YRe:
                    label = "Yre (1/Ohm)";
                    break;
                case EISValueType.Z:
                    label = "Z (Ohm)";
                    break;
                case EISValueType.YIm:
                    label = "Yim (1/Ohm)";
                    break;
                case EISValueType.ZRe:
                    label = "Zre (Ohm)";
                    break;
                case EISValueType.ZIm:
                    label = "Zim (Ohm)";
                    break;
                case EISValueType.DataSpacing:
                    label = "data spacing (-)";
                    break;
                case EISValueType.Alpha:
                    label = "alpha (-)";
                    break;
                case EISValueType.Cs:
                    label = "capacitance (F)";
                    break;
                case EISValueType.Permittivity:
                    label = "permittivity (-)";
                    break;
                case EISValueType.ComplexCapacitance:
                    label = "complex capacitance";
                    break;
                case EISValueType.ComplexPermittivity:
                    label = "complex permittivity";
                    break;
                // These three types, and any value without a case, return the empty string set
                // above.
                case EISValueType.FlowCircuit:
                    break;
                case EISValueType.E_Mag:
                    break;
                case EISValueType.ComplexTanDelta:
                    break;
            }
            return label;
        }

        internal bool IsHorizontal
        {
            get
            {
                // Top and Bottom count as horizontal; Left and Right, and thus Vertical, do not.
                if (AxisOrientation == enumAxisOrientation.Top) return true;
                return AxisOrientation == enumAxisOrientation.Bottom;
            }
        }

        internal bool NotInverted { get { return _notInverted; } set { _notInverted = value; } }


        /// <summary>
        /// value of the axis
        /// </summary>
        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please" +
        " delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        public Unit Unit { get { return _Unit; } set { _Unit = value; EnlargeFactor(); } }

        internal Prefix CurrentPrefix { get { return _CurrentPrefix; } }


        /// <summary>
        /// Reading either string reads Close, which may widen _far as a side effect.
        /// </summary>
        private string FarString { get { return Unit.Format(CurrentPrefix, Far); } }

        private string CloseString { get { return Unit.Format(CurrentPrefix, Close); } }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private void EnlargeFactor()
        {
            // Picks the prefix from the larger magnitude of the two legacy edges.
            double Max = Math.Abs(Far) > Math.Abs(Close) ? Math.Abs(Far) : Math.Abs(Close);

            // Both edges zero gives no magnitude to size a prefix from, so 0.001 is passed to
            // GetPrefix instead.
            if (Max == 0)
            {
                _CurrentPrefix = Unit.GetPrefix(0.001);
                return;
            }

            _CurrentPrefix = Unit.GetPrefix(Max);
        }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale(), EnlargeFactor() and Format() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2(), Format2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private string Format(double f)
        {
            return Unit.Format(CurrentPrefix, f);
        }
        /// <summary>
        /// Uses Unit2 with whatever prefix the last EnlargeFactor or EnlargeFactor2 run stored.
        /// </summary>
        public string Format2(double f)
        {
            return Unit2.Format(CurrentPrefix, f);
        }


        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private double Close
        {
            get
            {
                // An infinite close edge reads as 0, and an infinite far edge reads as 2 in Far.
                if (double.IsInfinity(_close)) return 0;

                // if both edges are equal, widen the far edge by 10%
                if (_close == _far)
                {
                    // This getter writes _far: with both edges at 2 and (int)Direction of -1, _far
                    // becomes about -2.2. The factor 1.1f is single precision, so the product is
                    // not exactly 2.2. Edges of 0 stay equal.
                    _far *= (int)Direction * 1.1f;
                }

                if (NotInverted)
                    return Math.Min(_close, _far);

                return _close;
            }
        }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private double Far
        {
            get
            {
                if (double.IsInfinity(_far)) return 2;
                if (NotInverted)
                    return Math.Max(_far, _close);
                else
                    return _far;
            }
        }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private double Max
        {
            get { return Math.Max(Far, Close); }
            // Ascending keeps the maximum at the far edge; any other direction puts it at the
            // close edge. Both setters rerun EnlargeFactor.
            set { if (Direction == CurveDirection.Ascending) _far = value; else _close = value; EnlargeFactor(); }
        }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private double Min
        {
            get { return Math.Min(Far, Close); }
            // Only a direction cast to -1 puts the minimum on the far edge; every other value
            // writes _close.
            set { if ((int)Direction == -1) _far = value; else _close = value; EnlargeFactor(); }
        }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private double Dist
        {
            get
            {
                // Close is read first, so its widening of equal non-zero edges already applies
                // when Far is read; with both edges zero the result is 1.
                if (Close - Far == 0) return 1;

                return Math.Abs(Far - Close);
            }
        }

        /// <summary>
        /// SetAxisValues keeps these ordered with _min2 ≤ _max2; the public setters assign as given
        /// and do not update the prefix.
        /// </summary>
        double _min2, _max2;

        public double Min2 { get { return _min2; } set { _min2 = value; } }
        public double Max2 { get { return _max2; } set { _max2 = value; } }


        /// <summary>
        /// return close or far, dependent on the <see cref="CurveDirection"/>
        /// </summary>
        public double Close2
        {
            get
            {
                double temp = 0;
                // For a Direction that is neither Ascending nor -1 as an int, both Close2 and Far2
                // return 0.
                if (Direction == CurveDirection.Ascending)
                {
                    temp = Min2;
                }
                else if ((int)Direction == -1)
                {
                    temp = Max2;
                }
                return temp;
            }
        }

        /// <summary>
        /// return close or far, dependent on the <see cref="CurveDirection"/>
        /// </summary>
        public double Far2
        {
            get
            {
                double temp = 0;
                if (Direction == CurveDirection.Ascending)
                {
                    temp = Max2;
                }
                else if ((int)Direction == -1)
                {
                    temp = Min2;
                }
                return temp;
            }
        }

        /// <summary>
        /// get Far2-Close2 value of the axis
        /// </summary>
        internal double Dist2
        {
            // Independent of Direction, so it stays non-negative whichever way the axis runs.
            get { return Math.Abs(Min2 - Max2); }
        }
        public void SetAxisValues(double edge1Value, double edge2Value)
        {
            // Keeps the current Direction and only replaces the edges.
            SetAxisValues(edge1Value, edge2Value, Direction);
        }
        internal void SetAxisValues(double edge1Value, double edge2Value, CurveDirection direction)
        {
            // Equal positive edges are widened by a tenth each way, so 5 and 5 become 4.5 and 5.5.
            if (edge1Value == edge2Value)
            {
                if (edge1Value > 0)
                {
                    edge1Value -= edge1Value / 10;
                    edge2Value += edge2Value / 10;
                }
                else
                {
                    // Equal zero or negative edges, such as -3 and -3, are replaced by the span -1
                    // to 1.
                    edge1Value = -1;
                    edge2Value = 1;
                }
            }

            // This runs after the widening, so equal negative infinities have already become -1
            // and 1 and pass. Equal positive infinities leave edge2 infinite and throw.
            if (double.IsInfinity(edge1Value) || double.IsInfinity(edge2Value))
            {
                throw new ArgumentException("Axis edge can not be Infinity");
            }

            // The argument order is irrelevant; which edge is close or far comes only from
            // Direction.
            Min2 = edge1Value < edge2Value ? edge1Value : edge2Value;
            Max2 = edge1Value > edge2Value ? edge1Value : edge2Value;

            // Direction must be stored before EnlargeFactor2 because Close2 and Far2 read it.
            Direction = direction;
            EnlargeFactor2();
        }
        private void EnlargeFactor2()
        {
            // Unlike EnlargeFactor, a magnitude of 0 is passed to GetPrefix as is, with no
            // substitute value.
            double Max = Math.Abs(Far2) > Math.Abs(Close2) ? Math.Abs(Far2) : Math.Abs(Close2);
            _CurrentPrefix = Unit2.GetPrefix(Max);
        }



        Unit _Unit2;

        /// <summary>
        /// value of the axis
        /// </summary>
        public Unit Unit2 { get { return _Unit2; } set { _Unit2 = value; EnlargeFactor2(); } }
        /// <summary>
        /// returns true if a change has been made, or false if nothing changed
        /// </summary>
        /// <param name="max"> </param>
        /// <param name="min"> </param>
        /// <returns> </returns>
        public bool SmartScale2(double min, double max)
        {
            double ten = 1;
            // A zero edge gives a log of negative infinity, which the branches below skip so the
            // other edge sets the scale.
            double logMax = Math.Log10(Math.Abs(max));
            double logMin = Math.Log10(Math.Abs(min));
            //check for special case where min or max are 0,
            //in that case just use the other value to format the axis
            if (double.IsInfinity(logMax))
            {
                // max is zero, so min alone sets the scale.
                logMax = logMin;
            }
            else if (double.IsInfinity(logMax) && double.IsInfinity(logMin))
            {
                logMax = 0;
            }
            else if (!double.IsInfinity(logMin))
            {
                // The larger exponent wins, so one power of ten covers both edge magnitudes.
                logMax = Math.Max(logMax, logMin);
            }

            // Rounding the exponent up keeps |max| / ten and |min| / ten within the 0 to 1 range
            // of SmartScales; for 47, log 1.67 rounds to 2, giving ten = 100.
            ten = Math.Pow(10, Math.Ceiling(logMax));

            // Both edges zero leave logMax at negative infinity, so ten is 0 and the axis is left
            // unchanged.
            if (ten == 0) return false;

            // A positive max rounds its magnitude up, a negative max rounds its magnitude down,
            // and min does the reverse, so each edge moves away from the middle of the range.
            double newMax = SmartRound(SmartScales, max / ten, max > 0) * ten;
            double newMin = SmartRound(SmartScales, min / ten, min <= 0) * ten;

            // Refuses to collapse the axis to a single value.
            if (newMin == newMax) return false;

            //return if nothing has changed
            if (newMin == Min2 && newMax == Max2) return false;


            // Only Min2 and Max2 change here; the prefix keeps its value from the last
            // EnlargeFactor2 run.
            Min2 = newMin;
            Max2 = newMax;

            return true;

        }

        /// <summary>
        /// Maps a scaled value onto the step table by magnitude and restores its sign; ceil chooses
        /// the step above and otherwise a step below.
        /// </summary>
        private static double SmartRound(double[] possible, double fl, bool ceil)
        {
            double result = 0;
            int sign = Math.Sign(fl);
            fl = Math.Abs(fl);

            // Zero rounds to zero in either direction.
            if (fl == 0) return 0;

            // Each step below fl overwrites result, so the last one wins. With ceil, 0.47 lands on
            // 0.5 and an exact 0.5 stays at 0.5. Without ceil it takes the step before the largest
            // step below, so 0.3 gives 0.2, 0.5 gives 0.25, and values at or under 0.1 give 0.
            for (int i = 0; i < possible.Length; i++)
            {
                if (fl > possible[i])
                {
                    if (fl == possible[i]) result = possible[i];
                    else if (ceil && i + 1 < possible.Length) result = possible[i + 1];
                    else if (!ceil && i - 1 >= 0) result = possible[i - 1];
                    else result = possible[i];
                }
            }

            // Restores the sign, so the rounding works on magnitudes.
            return result * sign;
        }

        [Obsolete("Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor() are deprecated, " +
            "use Min2, Max2, Far2, Close2, Dist2, Unit2, SmartScale2(), EnlargeFactor2() and SetAxisValues() instead. " +
            "As soon as Min, Max, Far, Close, Dist, Unit, SmartScale() and EnlargeFactor are no longer being used please delete them and rename the methods with a 2 at the end (remove the 2 :P).")]
        private bool SmartScale(double min, double max)
        {
            double ten = 1;
            double logMax = Math.Log10(Math.Abs(max));
            double logMin = Math.Log10(Math.Abs(min));
            //check for special case where min or max are 0,
            //in that case just use the other value to format the axis
            if (double.IsInfinity(logMax))
            {
                logMax = logMin;
            }
            else if (double.IsInfinity(logMax) && double.IsInfinity(logMin))
            {
                logMax = 0;
            }
            else if (!double.IsInfinity(logMin))
            {
                logMax = Math.Max(logMax, logMin);
            }

            ten = Math.Pow(10, Math.Ceiling(logMax));

            if (ten == 0) return false;

            double newMax = SmartRound(SmartScales, max / ten, max > 0) * ten;
            double newMin = SmartRound(SmartScales, min / ten, min <= 0) * ten;

            if (newMin == newMax) return false;

            //return if nothing has changed
            if (newMin == Min && newMax == Max) return false;


            // Min is written first, and EnlargeFactor runs after each of the two assignments.
            Min = newMin;
            Max = newMax;

            return true;

        }



        /// <summary>
        /// Check if the axis are equals (to determine if to change axis or not)
        /// </summary>
        /// <param name="obj">The axis to compare to</param>
        /// <returns>Equal or not</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Axis axis = (Axis)obj;

            // Equality uses only the legacy Close, Far and Unit, not Min2, Max2 or Unit2; reading
            // Close may widen _far on either axis.
            return ((axis.Close == Close) && (axis.Far == Far) && (axis.Unit.Equals(Unit)));
        }
    }
}
