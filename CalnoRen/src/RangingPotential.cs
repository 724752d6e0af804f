/*
 * Holds a minimum, a maximum and a start potential range snapped to a list of supported ranges,
 * and raises RangingChanged after each public change. Each public setter first stores log10 of the
 * requested factor, then snaps the value through CheckRange, and the start is clamped between the
 * bounds. PotentialRange follows the clamped start. Replacing the supported list sorts it and
 * re-snaps the minimum, maximum and start in that order, so the start is clamped against bounds
 * that are already updated. The supported list must be assigned before any range setter runs,
 * since CheckRange reads it.
 */
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using static CalnoRen.Method;

namespace CalnoRen
{
    public abstract class RangingPotential
    {
        /// <summary>
        /// Event triggered when one the ranging parameters is changed
        /// </summary>
        public event System.EventHandler RangingChanged;
        /// <summary>
        /// Raises the RangingChanged event
        /// </summary>
        protected virtual void OnRangingChanged()
        {
            // Copying the delegate to a local keeps it from turning null between the check and the
            // call if a handler unsubscribes on another thread.
            System.EventHandler handler = RangingChanged;
            if (handler != null) 
                handler(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Potential range used to define a range.
        /// </summary>
        public PotentialRange PotentialRange = new PotentialRange(PotentialRanges.pr1V);

        /// <summary>
        /// Stays null until SupportedPotentialRanges is assigned.
        /// </summary>
        private List<PotentialRange> __supportedpotentialrange;

        /// <summary>
        /// Gets or sets the list of potential ranges the instrument can autorange over.
        /// Throws an exception when the list is null or empty.
        /// </summary>
        public List<PotentialRange> SupportedPotentialRanges
        {
            get
            {
                return __supportedpotentialrange;
            }
            set
            {
                // A null or empty list is rejected rather than replaced, so the previous list
                // stays in place when this throws.
                if (value == null || value.Count == 0)
                    throw new Exception(LibStr.Err_Setup_InvalidPotentialRange);
                // The caller's list is stored by reference and sorted in place by ascending factor
                // through CompareTo, so later changes the caller makes to it affect this object.
                __supportedpotentialrange = value;
                __supportedpotentialrange.Sort();

                this.SetMinimumPotentialRange(this.MinimumPotentialRange);
                this.SetMaximumPotentialRange(this.MaximumPotentialRange);
                this.SetStartPotentialRange(this.StartPotentialRange);
            }
        }

        /// <summary>
        /// A supported range is kept as it is only while its stored log is NaN, which is the
        /// initial state. Once a public setter has recorded a log, the range is chosen again from
        /// 10 raised to that log. Example: setting the start to 100 mV stores -1, and a new list of
        /// 1 mV, 10 mV and 1 V then yields 1 V, the smallest range covering 0.1. An unsupported
        /// range with a NaN log uses its own factor.
        /// </summary>
        private PotentialRange CheckRange(PotentialRange potentialrange, float factor)
        {
            PotentialRange res;
            if (!this.SupportedPotentialRanges.Contains(potentialrange) || !float.IsNaN(factor))
            {
                if (float.IsNaN(factor))
                    res = potentialrange.Nearest(this.SupportedPotentialRanges);
                else
                    res = CalnoRen.PotentialRange.Nearest(this.SupportedPotentialRanges, (float)Math.Pow(10, factor));
            }
            else
                res = potentialrange;
            return res;
        }

        #region Minimum Potential Range  
        PotentialRange __MinimumPotentialRange = new PotentialRange(PotentialRanges.pr1mV);
        /// <summary>
        /// NaN marks that no public setter has chosen a minimum yet.
        /// </summary>
        float __MinimumPotentialRange_Factor = float.NaN;

        /// <summary>
        /// Gets or sets the minimum potential range.
        /// </summary>
        public virtual PotentialRange MinimumPotentialRange
        {
            get
            {
                return __MinimumPotentialRange;
            }
            set
            {
                // Recording the log before snapping lets a later change of the supported list
                // re-snap to the requested factor rather than to the range that was snapped
                // before.
                this.SetMinimumLog((float)Math.Log10(value.Factor));
                this.SetMinimumPotentialRange(value);
                this.OnRangingChanged();
            }
        }
        internal float GetMinimumLog()
        {
            return this.__MinimumPotentialRange_Factor;
        }
        internal void SetMinimumLog(float value)
        {
            this.__MinimumPotentialRange_Factor = value;
        }
        /// <summary>
        /// Bypasses snapping, the stored log, clamping of the start and the event.
        /// </summary>
        internal void SetMinimumRange(PotentialRange value)
        {
            this.__MinimumPotentialRange = value;
        }
        private void SetMinimumPotentialRange(PotentialRange value)
        {
            this.__MinimumPotentialRange = this.CheckRange(value, GetMinimumLog());
            // Raises the start to the new minimum if it fell below it; the active PotentialRange
            // field is not updated here.
            if (__StartPotentialRange < this.__MinimumPotentialRange)
                __StartPotentialRange = this.__MinimumPotentialRange;
        }
        #endregion

        #region Maximum Potential Range  
        PotentialRange __MaximumPotentialRange = new PotentialRange(PotentialRanges.pr1V);
        float __MaximumPotentialRange_Factor = float.NaN;

        /// <summary>
        /// Gets or sets the maximum potential range.
        /// </summary>
        public virtual PotentialRange MaximumPotentialRange
        {
            get
            {
                return this.__MaximumPotentialRange;
            }
            set
            {
                this.SetMaximumLog((float)Math.Log10(value.Factor));
                this.SetMaximumPotentialRange(value);
                this.OnRangingChanged();
            }
        }
        internal float GetMaximumLog()
        {
            return this.__MaximumPotentialRange_Factor;
        }
        internal void SetMaximumLog(float value)
        {
            this.__MaximumPotentialRange_Factor = value;
        }
        internal void SetMaximumRange(PotentialRange value)
        {
            // Along with the unchecked maximum, this also makes it the active range, without
            // changing the start or raising the event.
            this.__MaximumPotentialRange = value;
            this.PotentialRange = value;
        }
        private void SetMaximumPotentialRange(PotentialRange value)
        {
            this.__MaximumPotentialRange = this.CheckRange(value, GetMaximumLog());
            if (__StartPotentialRange > this.__MaximumPotentialRange)
                __StartPotentialRange = this.__MaximumPotentialRange;
        }
        #endregion

        #region Start Potential Range  
        PotentialRange __StartPotentialRange = new PotentialRange(PotentialRanges.pr1V);
        float __StartPotentialRange_Factor = float.NaN;

        /// <summary>
        /// Gets or sets the start potential range.
        /// </summary>
        public virtual PotentialRange StartPotentialRange
        {
            get
            {
                return __StartPotentialRange;
            }
            set
            {
                this.SetStartLog((float)Math.Log10(value.Factor));
                this.SetStartPotentialRange(value);
                this.OnRangingChanged();
            }
        }
        internal float GetStartLog()
        {
            return this.__StartPotentialRange_Factor;
        }
        internal void SetStartLog(float value)
        {
            this.__StartPotentialRange_Factor = value;
        }
        internal void SetStartRange(PotentialRange value)
        {
            // Stores the start and the active range together, without snapping, clamping or
            // raising the event.
            this.__StartPotentialRange = value;
            this.PotentialRange = value;
        }
        private void SetStartPotentialRange(PotentialRange value)
        {
            this.__StartPotentialRange = this.CheckRange(value, GetStartLog());
            // Clamps the snapped start into the bounds, e.g. a start of 1 V with a maximum of 100
            // mV becomes 100 mV.
            if (__StartPotentialRange > this.__MaximumPotentialRange)
                this.__StartPotentialRange = this.__MaximumPotentialRange;
            else if (__StartPotentialRange < this.__MinimumPotentialRange)
                this.__StartPotentialRange = this.__MinimumPotentialRange;
            // The active range is set to the clamped start, so replacing the supported list also
            // resets the active range.
            this.PotentialRange = this.__StartPotentialRange;
        }
        #endregion

        /// <summary>
        /// Gets a value that indicates whether the range can be changed during the measurement (whether the minimum and maximum range are different).
        /// </summary>
        public bool Autoranging
        {
            // Compares PR through the overloaded != operator, so distinct instances with the same
            // enum value count as a fixed range.
            get { return this.MinimumPotentialRange != this.MaximumPotentialRange; }
        }

        /// <summary>
        /// Returns the appropriate potential range for a given potential limit.
        /// </summary>
        /// <param name="potential">Potential in V.</param>
        /// <param name="capab">Capabilities to define the supported potential ranges.</param>
        /// <returns>Appropriate potential range.</returns>
        public static PotentialRange GetOptimalRangeForPotential(double potential, DeviceCapabilities capab)
        {
            var supPR = capab.SupportedPotentialRanges;

            // The result is the largest range whose factor does not exceed the absolute potential,
            // and the smallest range is used when the potential is zero or below every factor.
            // Example: with 1 V, 100 mV, 10 mV and 1 mV, a potential of -0.05 V skips 1 V and 100
            // mV and returns 10 mV. An empty capability list makes Last throw.
            var pr = supPR.OrderByDescending(p => p.Factor).ToArray();
            PotentialRange res;
            if (potential != 0)
            {
                double e = Math.Abs(potential);

                res = pr.FirstOrDefault(a => e >= a.Factor) ?? pr.Last();
            }
            else
                res = pr.Last();
            return res;
        }
    }
}
