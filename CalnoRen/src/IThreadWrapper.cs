/*
 * Delegates and contract for wrapping a thread: PSRun is the work to run, and CreateThreadFunc
 * builds a wrapper around it.
 */
namespace CalnoRen
{
	public delegate void PSRun();
	public delegate IThreadWrapper CreateThreadFunc(PSRun startFunc);

	public interface IThreadWrapper
	{
		int Priority { get; set; }
		bool IsAlive { get; }
		void Start();
		void Abort();
		int ThreadId { get; }
		bool IsBackground { get; set; }
		object InternalThead { get; }
	}
}
