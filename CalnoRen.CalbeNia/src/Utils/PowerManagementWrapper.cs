using Android.Content;
using Android.OS;

namespace CalnoRen.CalbeNia.Utils
{
    /// <summary>
    /// Wrapper class to access the power management. Use it to prevent to device to go to sleep.
    ///
    /// Uses a partial wake lock and a full wake lock.
    /// </summary>
    public static class PowerManagementWrapper
    {
        private static PowerManager.WakeLock partialWakeLock;
        private static PowerManager.WakeLock fullWakeLock;


        /// <summary>
        /// Init the wake locks by a new wake lock for the cpu and a new wake lock with the flag SCREEN_DIM_WAKE_LOCK
        /// </summary>
        /// <param name="context">The application context</param>
        public static void Init(Context context) {
            // Init must run before the other methods; until then both fields are null and
            // PreventSleep and AllowSleep do nothing.
            partialWakeLock = PowerManager.FromContext(context).NewWakeLock(WakeLockFlags.Partial, "CalnoRen");
            // The partial lock keeps the CPU running; the screen-dim lock also keeps the screen
            // on.
            fullWakeLock = PowerManager.FromContext(context).NewWakeLock(WakeLockFlags.ScreenDim, "CalnoRen");
        }

        /// <summary>
        /// Acquires the wake locks that are not held yet.
        /// </summary>
        public static void PreventSleep() {
            // Checking IsHeld stops repeated calls from stacking acquisitions, so a single
            // AllowSleep is enough to release.
            if (partialWakeLock?.IsHeld == false) {
                partialWakeLock.Acquire();
            }

            if (fullWakeLock?.IsHeld == false) {
                fullWakeLock.Acquire();
            }

        }

        /// <summary>
        /// Stops the wake locks after all wake locks are released again according to the wake lock specification
        /// </summary>
        public static void AllowSleep() {
            // Releasing only a held lock avoids the exception Android throws when a lock that is
            // not held is released.
            if (partialWakeLock?.IsHeld == true) {
                partialWakeLock?.Release();
            }

            if (fullWakeLock?.IsHeld == true) {
                fullWakeLock?.Release();
            }
        }
    }
}
