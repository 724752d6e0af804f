/*
 * Holds a ranging setup that pins the start, minimum, maximum and current range to one current
 * range. The supported list, sorted, is what each new range is checked against. Setting any of the
 * three bounds goes through the CurrentRange setter, and encoding writes that one range to three
 * method slots.
 */
using CalnoRen.Data;
using System;
using System.Linq;
using System.Collections.Generic;

namespace CalnoRen
{
    public class FixedCurrentRange : Ranging
    {
        /// <param name="range">The one range measured in.</param>
        /// <param name="supportedRanges">Ranges the range is kept within; null for all available ranges.</param>
        public FixedCurrentRange(CurrentRange range, List<CurrentRange> supportedRanges = null)
        {
            // The supported list is set before the range, so the range setter checks against this
            // list.
            SupportedCurrentRanges = supportedRanges;
            CurrentRange = range;
        }

        public override List<CurrentRange> SupportedCurrentRanges
        {
            get => _supportedCurrentRanges;
            set
            {
                // An empty or null list falls back to every available range.
                if (value == null || value.Count == 0) //we always want to show some ranges to the user
                    value = CurrentRange.AvailableCurrentRanges.ToList(); 

                _supportedCurrentRanges = value;
                // This sorts the caller's own list in place when one was passed.
                _supportedCurrentRanges.Sort();
                // Re-checks the held range so it stays within the new list.
                SetCurrentRange(CurrentRange);
            }
        }

        public override CurrentRange MaximumCurrentRange { get => CurrentRange; set => CurrentRange = value; }
        public override CurrentRange MinimumCurrentRange { get => CurrentRange; set => CurrentRange = value; }
        public override CurrentRange StartCurrentRange { get => CurrentRange; set => CurrentRange = value;  }


        public override CurrentRange CurrentRange
		{
			get => base.CurrentRange;
            set
            {
                // For a factor of 1000 this gives an exponent of 3, used as the start, maximum and
                // minimum alike.
                float newExp10 = (float)Math.Log10(value.Factor);

                SetStartLog(newExp10);
                SetMaximumLog(newExp10);
                SetMinimumLog(newExp10);

                // Compares the requested value, not the checked one, so the change event depends
                // on what was asked for.
                bool different = _currentRange != value;

                SetCurrentRange(value);

                if (different)
                    OnRangingChanged();
            }
        }

        private void SetCurrentRange(CurrentRange newRange) { 
            _currentRange = CheckRange(newRange, GetStartLog(), SupportedCurrentRanges);
        }

        internal override void SendEncodedMethod(EncodedMethodV0 method)
        {
            // Re-runs the setter so the range is checked again before it is written.
            CurrentRange = MaximumCurrentRange;
            method.SetCurrentRange(38, CurrentRange);
            method.SetCurrentRange(39, CurrentRange);
            method.SetCurrentRange(40, CurrentRange);
            method.SetBool(64, 4096);
        }
    }
}
