using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CalnoRen.Fitting
{
    /// <summary>
    /// List with fitting parameters
    /// </summary>
    public class Parameters : List<Parameter>
    {
        /// <summary>
        /// Returns array with all values incl. fixed parameters
        /// </summary>
        public double[] CurrentValues
        {
            get
            {
                var array = new List<double>();
                array.AddRange(this.CurrentFitValues);
                // Inserting each fixed value at its own index while walking upward rebuilds the
                // full order: with fixed, free and fixed parameters and fit values [2], this gives
                // [a, 2] and then [a, 2, c]. CurrentFitValues must already be set, for example by
                // InitCurrentFitValues.
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].Fixed)
                        array.Insert(i, this[i].Value);
                }
                return array.ToArray();
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double[] currentFitValues;
        /// <summary>
        /// Double array with Current fit values
        /// </summary>
        public double[] CurrentFitValues
        {
            get { return currentFitValues; }
            set { currentFitValues = value; }
        }

        /// <summary>
        /// Returns array with all values incl. fixed parameters
        /// </summary>
        public double[] NextValues
        {
            get
            {
                List<double> array = new List<double>();
                array.AddRange(this.NextFitValues);
                // Same merge as CurrentValues, built from the trial values instead.
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].Fixed)
                        array.Insert(i, this[i].Value);
                }
                return array.ToArray();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double[] nextFitValues;
        /// <summary>
        /// double array with Next fit values
        /// </summary>
        public double[] NextFitValues
        {
            get { return nextFitValues; }
            set { nextFitValues = value; }
        }

        /// <summary>
        /// Copies the values of the parameters that are not fixed to the Current fit values.
        /// Number of fixed parameters is counted in FixedParameterCount.
        /// </summary>
        public void InitCurrentFitValues()
        {
            List<double> values = new List<double>();
            // Reset first, so repeated calls count the fixed parameters afresh instead of adding
            // to the old total.
            this.FixedParameterCount = 0;
            foreach (Parameter par in this)
            {
                if (par.Fixed)
                    this.FixedParameterCount++;
                else
                    values.Add(par.Value);
            }
            this.CurrentFitValues = values.ToArray();
        }

        /// <summary>
        /// Sets NextFitValues as Current fit values for an new iteration.
        /// </summary>
        public void SetNewFitValuesAsCurrent()
        {
            int arrayLength = this.CurrentFitValues.Length;
            // A fresh array keeps CurrentFitValues from sharing storage with NextFitValues, so a
            // later AddStep cannot overwrite the adopted values.
            this.CurrentFitValues = new double[arrayLength];
            // NextFitValues must hold at least as many entries as CurrentFitValues.
            Array.Copy(this.NextFitValues, this.CurrentFitValues, arrayLength);
        }

        /// <summary>
        /// Adds step to current fit values to get new fit values.
        /// </summary>
        public void AddStep(double[] step)
        {
            // NextFitValues is written in place and never allocated here, so it must be created
            // beforehand. Step and CurrentFitValues need at least its length.
            for (int i = 0; i < this.NextFitValues.Length; i++)
            {
                this.NextFitValues[i] = this.CurrentFitValues[i] + step[i];
            }
        }

        /// <summary>
        /// Number of fixed parameters
        /// </summary>
        public int FixedParameterCount;
    }
}
