using System.Runtime.InteropServices;

namespace CalnoRen.Windows
{
    public static class PowerManagementWrapper
    {
        /// <summary>
        /// ES_CONTINUOUS keeps the requested state in force until the next call, instead of only
        /// resetting the idle timer once.
        /// </summary>
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        /// <summary>
        /// The execution state belongs to the calling thread, so PreventSleep and AllowSleep should
        /// be called from the same thread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState([In] uint esFlags);

        /// <summary>
        /// Prevent windows from going to sleep
        /// </summary>
        public static void PreventSleep()
        {
            // try to prevent sleep
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }
        /// <summary>
        /// restores sleep behavior
        /// </summary>
        public static void AllowSleep()
        {
            // restore sleep capability
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
