using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using static CalnoRen.Method;

namespace CalnoRen
{
    /// <summary>
    /// Current-range settings. Minimum, maximum and start are kept within the supported list, and
    /// the start, which is the current range, is kept between minimum and maximum.
    /// </summary>
    public abstract class Ranging
    {
        /// <summary>
        /// Event triggered when one the ranging parameters is changed
        /// </summary>
        public event EventHandler RangingChanged;
        /// <summary>
        /// Raises the RangingChanged event
        /// </summary>
        protected virtual void OnRangingChanged()
        {
            EventHandler handler = RangingChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        internal abstract void SendEncodedMethod(EncodedMethodV0 method);

        /// <summary>
        /// The range for the current to be measured
        /// </summary>
        protected CurrentRange _currentRange = CurrentRange.FromMicroamps(1000);

        /// <summary>
        /// The range for the current to be measured.
        /// </summary>
        public virtual CurrentRange CurrentRange
        { 
            get
            {
                return this._currentRange;
            }
            // No checking and no event here. StartCurrentRange reads and writes this same field.
            set { this._currentRange = value; }
        }
        /// <summary>
        /// Reference to the list of supported ranges for this device
        /// </summary>
        protected List<CurrentRange> _supportedCurrentRanges;
        /// <summary>
        /// Gets or sets the list of supported ranges.
        /// If this list is null or empty, the default AvailableCurrentRanges list is used.
        /// </summary>
        public virtual List<CurrentRange> SupportedCurrentRanges { 
            get
            { 
                return _supportedCurrentRanges; 
            } 
            set 
            { 
                // A null or empty list falls back to the full default list, whereas
                // RangingPotential throws in this case.
                if (value == null || value.Count == 0)
                    value = CalnoRen.CurrentRange.AvailableCurrentRanges.ToList();
                _supportedCurrentRanges = value;
                _supportedCurrentRanges.Sort();

                // Minimum and maximum are refitted to the new list first, so the start can then be
                // clamped between valid bounds.
                this.SetMinimumCurrentRange(this.MinimumCurrentRange);
                this.SetMaximumCurrentRange(this.MaximumCurrentRange);
                this.SetStartCurrentRange(this.StartCurrentRange);
            } 
        }
        /// <summary>
        /// Checks the supplied range against the list of supported ranges.
        /// </summary>
        public static CurrentRange CheckRange(CurrentRange cr, float factor, IEnumerable<CurrentRange> supportedCurrentRanges)
        {
            CurrentRange res;
            // A non-NaN log always wins: the result is the nearest supported range to 10^factor,
            // even when cr is itself supported. For example, factor -3 looks for 0.001. With a NaN
            // factor, a supported cr is returned unchanged.
            if (!supportedCurrentRanges.Contains(cr) || !float.IsNaN(factor))
            {
                if (float.IsNaN(factor))
                {
                    res = cr.Nearest(supportedCurrentRanges);
                }
                else
                {
                    res = CalnoRen.CurrentRange.Nearest(supportedCurrentRanges, (float)Math.Pow(10, factor));
                }
            }
            else
            {
                res = cr;
            }
            return res;
        }

        #region Minimum Current Range  
        CurrentRange __MinimumCurrentRange = CalnoRen.CurrentRange.FromMicroamps(1);
        /// <summary>
        /// The log10 of the requested factor is kept so the choice can be reapplied whenever the
        /// supported list changes.
        /// </summary>
        float __MinimumCurrentRange_Factor = (float)Math.Log10(CalnoRen.CurrentRange.FromMicroamps(1).Factor);

        /// <summary>
        /// Gets or sets the minimum current range.
        /// </summary>
        public virtual CurrentRange MinimumCurrentRange {
            get
            {
                return this.__MinimumCurrentRange;
            }
            set
            {
                // The log is stored before the check, so a later list change picks again from the
                // requested range, not the adjusted one.
                this.SetMinimumLog((float)Math.Log10(value.Factor));
                this.SetMinimumCurrentRange(value);
                this.OnRangingChanged();
            }
        }
        internal float GetMinimumLog()
        {
            return this.__MinimumCurrentRange_Factor;
        }
        internal void SetMinimumLog(float value)
        {
            this.__MinimumCurrentRange_Factor = value;
        }
        /// <summary>
        /// Sets the field directly, with no check, no log update and no event.
        /// </summary>
        internal void SetMinimumRange(CurrentRange value)
        {
            this.__MinimumCurrentRange = value;
        }

        private void SetMinimumCurrentRange(CurrentRange value)
        {
            this.__MinimumCurrentRange = CheckRange(value, GetMinimumLog(), SupportedCurrentRanges);
            // Raises the current range if it is now below the minimum.
            if (_currentRange < this.__MinimumCurrentRange)
            {
                _currentRange = this.__MinimumCurrentRange;
            }
        }
        #endregion

        #region Maximum Current Range  
        CurrentRange __MaximumCurrentRange = CalnoRen.CurrentRange.FromMicroamps(1000);
        float __MaximumCurrentRange_Factor = (float)Math.Log10(CalnoRen.CurrentRange.FromMicroamps(1000).Factor);

        /// <summary>
        /// Gets or sets the maximum current range.
        /// </summary>
        public virtual CurrentRange MaximumCurrentRange
        {
            get
            {
                return this.__MaximumCurrentRange;
            }
            set
            {
                this.SetMaximumLog((float)Math.Log10(value.Factor));
                this.SetMaximumCurrentRange(value);
                this.OnRangingChanged();
            }
        }
        internal float GetMaximumLog()
        {
            return this.__MaximumCurrentRange_Factor;
        }
        internal void SetMaximumLog(float value)
        {
            this.__MaximumCurrentRange_Factor = value;
        }
        /// <summary>
        /// Unlike SetMinimumRange, this also makes the value the current range through the virtual
        /// setter.
        /// </summary>
        internal void SetMaximumRange(CurrentRange value)
        {
            this.__MaximumCurrentRange = value;
            this.CurrentRange = value;
        }

        private void SetMaximumCurrentRange(CurrentRange value)
        {
            this.__MaximumCurrentRange = CheckRange(value, GetMaximumLog(), SupportedCurrentRanges);
            if (_currentRange > this.__MaximumCurrentRange)
            {
                _currentRange = this.__MaximumCurrentRange;
            }
        }
        #endregion

        #region Start Current Range  
        /// <summary>
        /// There is no separate start field, because the start range is _currentRange itself.
        /// </summary>
        float __StartCurrentRange_Factor = (float)Math.Log10(CalnoRen.CurrentRange.FromMicroamps(1000).Factor);

        /// <summary>
        /// Gets or sets the start current range.
        /// </summary>
        public virtual CurrentRange StartCurrentRange
        {
            get
            {
                return _currentRange;
            }
            set
            {
                this.SetStartLog((float)Math.Log10(value.Factor));
                this.SetStartCurrentRange(value);
                this.OnRangingChanged();
            }
        }
        internal float GetStartLog()
        {
            return this.__StartCurrentRange_Factor;
        }
        internal void SetStartLog(float value)
        {
            this.__StartCurrentRange_Factor = value;
        }
        internal void ApplyCurrentRange(CurrentRange value)
        {
            this.CurrentRange = value;
        }

        private void SetStartCurrentRange(CurrentRange value)
        {
            // This goes through the virtual CurrentRange setter, and the clamp below then writes
            // the field directly.
            CurrentRange = CheckRange(value, GetStartLog(), SupportedCurrentRanges);
            
            if (_currentRange > this.__MaximumCurrentRange)
            {
                _currentRange = this.__MaximumCurrentRange;
            }
            else if (_currentRange < this.__MinimumCurrentRange)
            {
                _currentRange = this.__MinimumCurrentRange;
            }
        }
        #endregion

        /// <summary>
        /// Gets a value that indicates whether the range can be changed during the measurement (whether the minimum and maximum range are different).
        /// </summary>
        public bool Autoranging
        {
            get { return this.MinimumCurrentRange != this.MaximumCurrentRange; }
        }
        
        /// <summary>
        /// Returns the optimal range for a given current based on the supported ranges and min-/max ranges.
        /// </summary>
        /// <param name="current">Current in µA.</param>
        /// <returns>Optimal current range to use.</returns>
        public sbyte GetOptimalRangeForCurrent(double current, DeviceCapabilities capab)
        {
            // The index is log10 of the current in nA, rounded to the nearest integer. For 5 µA,
            // log10(5000) is about 3.7, which gives 4. A zero current returns 0 without consulting
            // capab.
            int range;
            if (current != 0)
                range = Convert.ToInt32(Math.Log10(Math.Abs(current * 1000)));
            else
                return 0;

            // This is the current in units of 10^(range-3) µA. For 5 µA with index 4 the result is
            // 0.5.
            double Icheck = current / Math.Pow(10, (range - 3));

            if (Math.Abs(Icheck) > capab.MaxCurrent)  // maximum value on current range
                range++;

            // get lowest supported range

            if (range < capab.SupportedRanges.First().CRbyte)
                range = capab.SupportedRanges.First().CRbyte;

            // The index is never below the first supported CRbyte. Values outside -128..127 make
            // Convert.ToSByte throw OverflowException.
            return Convert.ToSByte(range);
        }
    }
}
