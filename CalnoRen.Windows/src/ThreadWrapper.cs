/*
 * Wraps a Thread behind IThreadWrapper, either built around a PSRun delegate or adopted from an
 * existing thread such as the current one, and forwards lifecycle and property calls to it.
 */
using System.Threading;
using System.Diagnostics;
using CalnoRen;

internal sealed class ThreadWrapper : IThreadWrapper
{
	internal ThreadWrapper(PSRun action)
	{
		// The action runs only once Start is called, not at construction.
		_thread = new Thread(delegate() { action(); });
	}

	internal ThreadWrapper(Thread thread)
	{
		_thread = thread;
	}

	public object GetInternalThread()
	{
		return _thread;
	}

	internal static IThreadWrapper Create(PSRun action)
	{
		return new ThreadWrapper(action);
	}

	public static void Sleep(int milliseconds) { Thread.Sleep(milliseconds); }
	public static void SpinFor(int iterations) { Thread.SpinWait(iterations); }

	public static IThreadWrapper GetCurrent()
	{
		// Each call builds a new wrapper, so two results for the same thread are distinct objects
		// sharing one Thread.
		return new ThreadWrapper(Thread.CurrentThread);
	}

	public bool IsAlive
	{
		get { return _thread.IsAlive; }
	}
	public int ThreadId
	{
		get { return _thread.ManagedThreadId; }
	}
	public int Priority
	{
		get { return (int)_thread.Priority; }
		// The integer is cast straight to ThreadPriority, so it must match one of that enum's
		// values.
		set { _thread.Priority = (ThreadPriority)value; }
	}
	public bool IsBackground
	{
		get { return _thread.IsBackground; }
		set { _thread.IsBackground = value; }
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Thread _thread;
	public object InternalThead
	{
		get { return _thread; }
	}

	public void Abort()
	{
		_thread.Abort();
	}

	public void Start()
	{
		_thread.Start();
	}

}
