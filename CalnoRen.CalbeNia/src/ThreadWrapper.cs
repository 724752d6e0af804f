using CalnoRen;
using System.Threading;
using Android.OS;
using Android.Runtime;

/// <summary>
/// When a class implements the IThreadWrapper interface, the core library uses these methods to start the measurment in a new thread.
/// </summary>
internal sealed class ThreadWrapper : IThreadWrapper
{
    /// <summary>
    /// Every member forwards to this one thread; a wrapper made from a thread id or the current
    /// thread controls that existing thread rather than a copy.
    /// </summary>
    Thread t;


    /// <summary>
    /// Initializes a new instance of the <see cref="T:ThreadWrapper"/> class.
    /// </summary>
    /// <param name="run">The PSRun instance.</param>
    internal ThreadWrapper(PSRun run)
    {
        // The thread is only created here, not started; Start must be called once, and a second
        // call on the same thread throws.
        t = new Thread(delegate()
                            {
                                run();
                            });
    }

    internal ThreadWrapper(Thread _t)
    {
        t = _t;
    }

    /// <summary>
    /// Gets the internal thread.
    /// </summary>
    /// <returns></returns>
    public object GetThreadObject()
    {
        return t;
    }
    /// <summary>
    /// Returns a IThreadWrapper that wraps a new Thread that executes the specified PSRun Method
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    internal static IThreadWrapper Create(PSRun t)
    {
        PSRun _t = t;
        return new ThreadWrapper(_t);
    }

    /// <summary>
    /// Sleeps for the specified time in ms.
    /// </summary>
    /// <param name="ms">Time in milliseconds.</param>
    public static void Sleep(int ms)
    {
        Thread.Sleep(ms);
    }

    /// <summary>
    /// Spins for the specified number of iterations.
    /// </summary>
    /// <param name="ticks">Number of spin iterations.</param>
    public static void Spin(int ticks)
    {
        // The count is spin iterations, not a time, so the delay depends on the processor.
        Thread.SpinWait(ticks);
    }

    /// <summary>
    /// Returns the current thread.
    /// </summary>
    /// <returns></returns>
    public static IThreadWrapper CurrentWrapper()
    {
        // Each call returns a new wrapper around the calling thread, so two wrappers for one
        // thread are separate objects sharing the same thread.
        return new ThreadWrapper(Thread.CurrentThread);
    }

    /// <summary>
    /// Gets a value indicating whether this thread is Alive.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is alive; otherwise, <c>false</c>.
    /// </value>
    public bool IsAlive
    {
        get
        {
            return t.IsAlive;
        }
    }

    /// <summary>
    /// Gets the ID of the thread.
    /// </summary>
    /// <value>The thread ID.</value>
    public int ThreadId
    {
        get
        {
            return t.ManagedThreadId;
        }
    }

    /// <summary>
    /// Gets or sets the priority of the thread.
    /// </summary>
    /// <value>The priority.</value>
    public int Priority
    {
        get
        {
            // The int is the ThreadPriority enum value, so a caller that sets it must pass a value
            // that enum defines.
            return (int)t.Priority;
        }
        set
        {
            t.Priority = (ThreadPriority)value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this thread is a background thread.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is background; otherwise, <c>false</c>.
    /// </value>
    public bool IsBackground
    {
        get
        {
            return t.IsBackground;
        }
        set
        {
            // A background thread does not keep the process alive, so a running measurement set to
            // true ends when the foreground threads finish.
            t.IsBackground = value;
        }
    }

    /// <summary>
    /// Gets the internal thread.
    /// </summary>
    public object InternalThead
    {
        get
        {
            return t;
        }
    }

    /// <summary>
    /// Abort the thread.
    /// </summary>
    public void Abort()
    {
        t.Abort();
    }

    /// <summary>
    /// Starts the thread.
    /// </summary>
    public void Start()
    {
        t.Start();
    }
}
