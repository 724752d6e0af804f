using System;

namespace CalnoRen
{
    /// <summary>
    /// Sleep control works only through the two callbacks supplied to Init.
    /// </summary>
    public static class PowerManagement
    {
        #region Lib Public Members

        /// <summary>
        /// Initializes the power management system
        /// </summary>
        /// <param name="preventSleepFunc">Function that needs to be called to prevent the system from going to sleep or hibernating.</param>
        /// <param name="allowSleepFunc">Function that needs to be called when it is allowed for the system to go to sleep or hibernating.</param>
        public static void Init(Action preventSleepFunc, Action allowSleepFunc)
        {
            // A later call replaces both callbacks. Passing null brings back the missing-callback
            // exception.
            PreventSleepMethod = preventSleepFunc;
            AllowSleepMethod = allowSleepFunc;
        }

        /// <summary>
        /// Prevents the system from going to sleep or hibernating.
        /// </summary>
        public static void PreventSleep()
        {
            // Throws until Init has supplied a callback, so Init must run before a measurement
            // asks to stay awake.
            if (PreventSleepMethod == null)
                throw new NullReferenceException(LibStr.Err_PowerManagementMissing);
            PreventSleepMethod();
        }

        /// <summary>
        /// Allows the system to go to sleep or hibernating.
        /// </summary>
        public static void AllowSleep()
        {
            if (AllowSleepMethod == null)
                throw new NullReferenceException(LibStr.Err_PowerManagementMissing);
            AllowSleepMethod();
        }

        #endregion

        #region Lib Internal Members

        private static Action PreventSleepMethod;
        private static Action AllowSleepMethod;

        #endregion
    }
}
