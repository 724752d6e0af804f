/*
 * Delegates to run work on the user thread, get the current thread wrapper, spin-wait, and sleep.
 */
namespace CalnoRen
{
	public delegate void RunOnUserThreadFunc(PSRun action);
	public delegate IThreadWrapper GetCurrentThreadFunc();
	public delegate void SpinWaitFunc(int iterations);

	public delegate void SleepFunc(int ms);
}
