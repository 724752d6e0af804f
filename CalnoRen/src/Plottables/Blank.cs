using System;
using System.Collections.Generic;

namespace CalnoRen.Plottables
{
    /// <summary>
    /// Static blank methods
    /// </summary>
    [Obsolete]
    public static class Blank
    {
        static EventHandler BlankCurveAvailableChangedEvent;
        /// <summary>
        /// Event handler for detecting changes on whether the curves of a blank measurements of the same 'technique id' is available
        /// </summary>
        public static event EventHandler BlankCurveAvailableChanged
        {
            add
            {
                EventHandler handler;
                EventHandler newHandler;
                // Delegates are immutable, so a combined one is swapped in only if the field still
                // holds the one read; if another thread changed it meanwhile, the loop retries, so
                // no subscription is lost.
                do
                {
                    handler = BlankCurveAvailableChangedEvent;
                    newHandler = (EventHandler)Delegate.Combine(handler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref BlankCurveAvailableChangedEvent, newHandler, handler) != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler newHandler;
                // Same retry as in add.
                do
                {
                    handler = BlankCurveAvailableChangedEvent;
                    newHandler = (EventHandler)Delegate.Remove(handler, value);
                } while (System.Threading.Interlocked.CompareExchange(ref BlankCurveAvailableChangedEvent, newHandler, handler) != handler);
            }
        }
        static Curve blankCurve;
        /// <summary>
        /// The blank curve
        /// </summary>
        public static Curve BlankCurve
        {
            get
            {
                return blankCurve;
            }
            set
            {
                blankCurve = value;
                if (value == null)
                {
                    // Clearing the blank also switches off its use; setting one never switches it
                    // back on.
                    UseBlank = false;
                }
                else
                {
                    // This marks the caller's curve object itself.
                    blankCurve.MeasType = MeasType.Blank;
                }

                // Raised on every set, even null to null, with a null sender since the class is
                // static.
                if (BlankCurveAvailableChangedEvent != null)
                    BlankCurveAvailableChangedEvent(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// whether to use the blank when available. 
        /// </summary>
        public static bool UseBlank;
    }
}
