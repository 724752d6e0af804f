/*
 * Two static methods each pass one fixed flag value to the kernel32 SetThreadExecutionState
 * function, which applies to the calling thread.
 */
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace CalnoRen.Windows
{
  public static class PowerManagementWrapper
  {
    [return: MarshalAs(UnmanagedType.U4)]
    [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", CharSet = CharSet.None, ExactSpelling = false, SetLastError = true)]
    private static extern uint SetThreadExecutionState([MarshalAs(UnmanagedType.U4), In] uint esFlags);

    public static void PreventSleep()
    {
      // The returned previous state is discarded here and in AllowSleep.
      PowerManagementWrapper.SetThreadExecutionState(2147483649U);
    }

    public static void AllowSleep()
    {
      PowerManagementWrapper.SetThreadExecutionState(2147483648U);
    }
  }
}
