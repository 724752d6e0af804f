/*
 * Builds script lines and holds sine-wave curves tied to impedimetric iteration methods. A
 * ScriptLine pairs a command with its arguments and an indentation string made of repeated
 * StringTable units. Its constructors chain, so command, indentation and arguments are set in that
 * order. SineCurve wraps X/Y data with the frequency, duration, acquisition time and DC value of
 * one sine, and computes the mean Y on construction. It can find the negative-to-positive crossing
 * and rotate the Y data by that many points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CalnoRen;
using CalnoRen.Techniques;
using System.Runtime.CompilerServices;

namespace CalnoRen
{
    public class ScriptLine
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _indentation = string.Empty;
        public readonly CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands Command;
        public readonly IEnumerable<string> Args = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _function = null;

        /// <summary>
        /// Protected, so only derived types build lines this way. Command is left at its default
        /// value.
        /// </summary>
        protected ScriptLine(string[] args, int indentation)
        {
            Args = args;
            for (int i = 1; i <= indentation; i++)
                _indentation += StringTable.Get(-932549333);
        }

        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command)
        {
            Command = command;
        }

        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command, int indentation) : this(command)
        {
            SetIndentation(indentation);
        }

        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command, IEnumerable<string> args) : this(command)
        {
            Args = args;
        }

        /// <summary>
        /// The indentation constructor runs first, then Args is set; Args is readonly, so only a
        /// constructor can assign it.
        /// </summary>
        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command, IEnumerable<string> args, int indentation) : this(command, indentation)
        {
            Args = args;
        }

        // One argument, as text or as a whole number.
        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command, string arg) : this(command, new[] { arg })
        {
        }

        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command, string arg, int indentation) : this(command, new[] { arg }, indentation)
        {
        }

        /// <summary>
        /// The invariant culture keeps the number's text independent of the current culture.
        /// </summary>
        public ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands command, int arg, int indentation) : this(command, new[] { arg.ToString(System.Globalization.CultureInfo.InvariantCulture) }, indentation)
        {
        }

        public string Indentation { get { return this._indentation; } }

        public string Function { get { return this._function; } protected set { this._function = value; } }

        public static ScriptLine SetPGStatMode(MethodScript.PGStatModes pgStatMode)
        {
            return new ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.SetPGStatMode, new string[] { pgStatModeToString(pgStatMode) });
        }

        public static ScriptLine SetPGStatMode(MethodScript.PGStatModes pgStatMode, int indentation)
        {
            return new ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.SetPGStatMode, new string[] { pgStatModeToString(pgStatMode) }, indentation);
        }


        /// <summary>
        /// Returns the floor of log2 of the enum's integer value as text: 1 gives "0", 4 gives "2"
        /// and 6 gives "2". Zero is special-cased to "0" because Math.Log(0) is negative infinity.
        /// </summary>
        private static string pgStatModeToString(MethodScript.PGStatModes a)
        {
            // take log2(a)
            double lg2a = ((int)a == 0) ? 0 : (int)(Math.Log((double)((int)a)) / Math.Log(2));
            string val = ((int)lg2a).ToString();
            return val;
        }


        /// <summary>
        /// Appends one unit per level to the existing indentation, so calling it twice accumulates.
        /// Zero or a negative count adds nothing.
        /// </summary>
        public void SetIndentation(int indentation)
        {
            for (int i = 1; i <= indentation; i++)
                this._indentation += StringTable.Get(-932549333);
        }
    }    

    public class SineCurve : CalnoRen.Plottables.Curve
    {
        public bool ShowInvertedY = false;
        public readonly CalnoRen.Techniques.ImpedimetricIterationMethodBase Method;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _time = float.NaN;
        public readonly float Frequency;
        public readonly double SineDuration;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Data.IDataValue _DC = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _ymean = 0.0;

        /// <summary>
        /// Frequency comes from m when it is not null, otherwise from the frequency argument. Ymean
        /// reflects only the Y data present now, so points added later need another CalcYMean call.
        /// </summary>
        public SineCurve(CalnoRen.Techniques.ImpedimetricIterationMethodBase m, Data.DataArray xData, Data.DataArray yData, float frequency = 0.0f, double sineDuration = 0.0) : base(xData, yData, StringTable.Get(-932512829), true)
        {
            Method = m;
            Frequency = m == null ? frequency : m.Frequency;
            CalcYMean();
            SineDuration = sineDuration;
        }

        public enum EnumSine
        {
            SineE,
            SineI
        }

        /// <summary>
        /// Gets the Time at which this sine was acquired.
        /// </summary>
        public float Time { get { return this._time; } set { this._time = value; } }

        /// <summary>
        /// Gets the IDataValue associated with the DC at which this sine was acquired.
        /// </summary>
        public Data.IDataValue DC { get { return this._DC; } set { this._DC = value; } }

        /// <summary>
        /// Gets the percentage of the current range resolution.
        /// </summary>
        /// <param name="maxDigital">The max digital value of the range, -(max digital value) will be calculated automatically</param>
        /// <example>maxDigital = 65535/2</example>
        public float GetPercentageOfResolution(float maxDigital)
        {
            // For example, MaxY 20000, MinY -3616 and maxDigital 32767.5 give (20000 + 3616) /
            // 32767.5 * 100 ≈ 72.
            return (float)(((Math.Abs(this.MaxY) + Math.Abs(this.MinY))) / maxDigital) * 100;
        }

        /// <summary>
        /// Looks for a crossing from negative to positive in the values from GetValues(Ymean),
        /// judged by averaging up to three neighbours on each side (fewer near the ends). It keeps
        /// the candidate with the smallest absolute value, and ties keep the earlier index. The
        /// first and last indices are never tested, and 0 is returned when nothing qualifies. At i
        /// = 1 it reads index 4, so at least five values are needed. Example: for [-3, -2, -1, 0.5,
        /// 2, 3, 4], indices 1, 2 and 3 qualify with |y| of 2, 1 and 0.5, so 3 is returned.
        /// </summary>
        public int GetSineXPointsShift()
        {
            int iminnegative = 0;
            double iminval = double.MaxValue;
            double[] ydataval = this.YAxisDataArray.GetValues(this.Ymean);
            for (int i = 1; i < ydataval.Length - 1; ++i)
            {
                if (i == 1)
                {
                    if ((Math.Abs(ydataval[i]) < iminval) && (ydataval[i - 1] < 0) && ((ydataval[i + 1] + ydataval[i + 2] + ydataval[i+3])/3>0))
                    {
                        iminnegative = i;
                        iminval = Math.Abs(ydataval[i]);
                    }
                }
                else if (i == 2)
                {
                    if ((Math.Abs(ydataval[i]) < iminval) && ((ydataval[i - 1] + ydataval[i - 2]) / 2 < 0) && ((ydataval[i + 1] + ydataval[i + 2] + ydataval[i + 3]) / 3 > 0))
                    {
                        iminnegative = i;
                        iminval = Math.Abs(ydataval[i]);
                    }
                }
                else if (i == ydataval.Length - 2)
                {
                    if ((Math.Abs(ydataval[i]) < iminval) && ((ydataval[i - 1] + ydataval[i - 2] + ydataval[i - 3]) / 3 < 0) && (ydataval[i + 1] > 0))
                    {
                        iminnegative = i;
                        iminval = Math.Abs(ydataval[i]);
                    }
                }
                else if (i == ydataval.Length - 3)
                {
                    if ((Math.Abs(ydataval[i]) < iminval) && ((ydataval[i - 1] + ydataval[i - 2] + ydataval[i - 3]) / 3 < 0) && ((ydataval[i + 1] + ydataval[i + 2])/2 > 0))
                    {
                        iminnegative = i;
                        iminval = Math.Abs(ydataval[i]);
                    }
                }

                else if ((Math.Abs(ydataval[i]) < iminval) && ((ydataval[i - 1] + ydataval[i - 2] + ydataval[i - 3]) / 3 < 0) && ((ydataval[i + 1] + ydataval[i + 2] + ydataval[i + 3]) / 3 > 0))
                {
                    iminnegative = i;
                    iminval = Math.Abs(ydataval[i]);
                }
                
            }

            return iminnegative;
        }


        /// <summary>
        /// Gets a shifted curve
        /// </summary>
        /// <param name="iShift">points to shift in the x data</param>
        public SineCurve ShiftCurve(int iShift)
        {
            // Rotates the Y values left by iShift while X stays as it is, so [a, b, c, d] with
            // iShift 1 becomes [b, c, d, a]. iShift must lie between 0 and NPoints, and 0 keeps
            // the order.
            Data.DataArray newYData = (Data.DataArray)this.YAxisDataArray.Clone(false);

            for (int i = iShift; i < NPoints; i++)
                newYData.Add(new Data.GenericValue(this.GetYValue(i)));
            for (int i = 0; i < iShift; i++)
                newYData.Add(new Data.GenericValue(this.GetYValue(i)));

            // The additions are announced once, with the final count, after both loops.
            newYData.OnNewDataAdded(newYData.Count);

            // The new curve takes Frequency from Method, or 0 when Method is null, and gets
            // SineDuration 0. Time, DC and ShowInvertedY are not carried over, and Ymean is
            // recomputed by the constructor.
            return new SineCurve(this.Method, (Data.DataArray)this.XAxisDataArray.Clone(true), newYData);
        }

        /// <summary>
        /// Gets the ymean  
        /// </summary>
        public double Ymean
        {
            get { return this._ymean; }
        }

        /// <summary>
        /// Method that calculates the ymean then sets the value to the property ymean
        /// </summary>
        public void CalcYMean()
        {
            // The mean is the plain sum over NPoints, so 1, 2 and 6 give 3.
            double av = 0.0;
            foreach (Data.IDataValue v in this.YAxisDataArray.Values)
                av += v.Value;
            // With no points the previous mean is kept (0.0 for a new curve) instead of dividing
            // by zero.
            if (this.NPoints != 0)
                this._ymean = av / this.NPoints;
        }
    }
}
