/*
 * Turns the slider's tick indices into range objects on the method editor activity. The callback
 * picks the current-range or potential-range path from the type argument, orders the two indices
 * into a minimum and a maximum, looks both up in the bar's SupportedRanges, and stores them on the
 * activity. Unless the activity reports that a method is still loading, it then asks the activity
 * to validate the method.
 */
using Android.App;
using CalnoRen;
using com.calnoren.pstouch.Views;
using System;

namespace com.calnoren.pstouch.Views
{
    public class RangeSeekBarChangeListener<T> : RangeSeekBar<T>.OnRangeSeekBarChangeListener where T : IRange
    {
        private MethodEditorActivity Activity;
        public RangeSeekBarChangeListener(MethodEditorActivity activity)
        {
            Activity = activity;
        }

        public void OnRangeSeekBarValuesChanged(RangeSeekBar<T> bar, int thumb1Value, int thumb2Value)
        {
            Type test = typeof(T);
            // Any other type argument skips the range assignment but still reaches validation.
            if (test == typeof(CalnoRen.CurrentRange))
            {
                OnRangeSeekBarCRValuesChanged(bar, thumb1Value, thumb2Value);
            }
            else if (test == typeof(CalnoRen.PotentialRange))
            {
                OnRangeSeekBarPRValuesChanged(bar, thumb1Value, thumb2Value);
            }

            if (!Activity.MethodLoading)
            {
                Activity.ValidateMethod();
            }
        }

        public void OnRangeSeekBarCRValuesChanged(RangeSeekBar<T> bar, int thumb1Value, int thumb2Value)
        {
            CurrentRange crMin;
            CurrentRange crMax;
            // The thumbs can cross, so the smaller index is always taken as the minimum. The as
            // cast yields null if a list entry is not a CurrentRange.
            if (thumb1Value <= thumb2Value)
            {
                crMin = bar.SupportedRanges[thumb1Value] as CalnoRen.CurrentRange;
                crMax = bar.SupportedRanges[thumb2Value] as CalnoRen.CurrentRange;
            }
            else
            {
                crMin = bar.SupportedRanges[thumb2Value] as CalnoRen.CurrentRange;
                crMax = bar.SupportedRanges[thumb1Value] as CalnoRen.CurrentRange;
            }
            Activity.CurrentRangeMin = crMin;
            Activity.CurrentRangeMax = crMax;
        }

        public void OnRangeSeekBarPRValuesChanged(RangeSeekBar<T> bar, int thumb1Value, int thumb2Value)
        {
            PotentialRange prMin;
            PotentialRange prMax;
            // Same ordering as the current-range path, but the entries are cast to PotentialRange.
            if (thumb1Value <= thumb2Value)
            {
                prMin = bar.SupportedRanges[thumb1Value] as CalnoRen.PotentialRange;
                prMax = bar.SupportedRanges[thumb2Value] as CalnoRen.PotentialRange;
            }
            else
            {
                prMin = bar.SupportedRanges[thumb2Value] as CalnoRen.PotentialRange;
                prMax = bar.SupportedRanges[thumb1Value] as CalnoRen.PotentialRange;
            }
            Activity.PotentialRangeMin = prMin;
            Activity.PotentialRangeMax = prMax;
        }
    }
}
