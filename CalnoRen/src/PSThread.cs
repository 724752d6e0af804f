using System;
using System.Threading;
using static CalnoRen.PSThread.ThreadPriorities;
using System.Buffers;
using System.Diagnostics;

namespace CalnoRen
{
    ///<summary>
    /// A wrapper class for thread creation.
    /// </summary>
    public sealed class PSThread
    {
        /// <summary>
        /// These delegates are set only by Init. Until then, every member that uses them throws
        /// NullReferenceException.
        /// </summary>
        static CreateThreadFunc createThread;
        static SleepFunc sleep;
        static SpinWaitFunc spinWait;
        
        static GetCurrentThreadFunc getCurThread;
        static RunOnUserThreadFunc runOnUserThread;
        IThreadWrapper thread;

        /// <summary>
        /// Creates a <see cref="PSThread"/> instance for external threading implementation.
        /// </summary>
        /// <param name="threadStart"></param>
        public PSThread(PSRun threadStart)
        {
            // This is checked before the delegate is called, so a missing Init surfaces with this
            // message.
            if (createThread == null)
                throw new NullReferenceException(Strings.ThreadingNotInitialized);
            thread = createThread(threadStart);
        }

        /// <summary>
        /// Creates an instance for built-in threading implementation.
        /// </summary>
        /// <param name="thread"></param>
        public PSThread(IThreadWrapper thread)
        {
            // Init is still required even though createThread is not called here. Its null check
            // stands in for "threading initialised".
            if (createThread == null)
                throw new NullReferenceException(Strings.ThreadingNotInitialized);
            this.thread = thread;
        }

        /// <summary>
        /// Returns the current thread.
        /// </summary>
        public static PSThread CurrentThread
        {
            get
            {
                if (getCurThread == null)
                    throw new NullReferenceException(Strings.ThreadingNotInitialized);
                // Each call wraps a fresh instance, so compare results with == rather than by
                // reference.
                return new PSThread(getCurThread());
            }
        }

        /// <summary>
        /// Sets the function for thread creation
        /// </summary>
        /// <param name="createThreadFunc"></param>
        /// <param name="sleepFunc"></param>
        /// <param name="threadPriorities"></param>
        /// <param name="getCurThreadFunc"></param>
        public static void Init(CreateThreadFunc createThreadFunc, SleepFunc sleepFunc, SpinWaitFunc spinWaitFunc, int[] threadPriorities, GetCurrentThreadFunc getCurThreadFunc)
        {
            createThread = createThreadFunc;
            sleep = sleepFunc;
            spinWait = spinWaitFunc;
            getCurThread = getCurThreadFunc;
            // Priorities are set last, so a wrong-length array throws after the delegates are
            // already stored. A null array throws on its Length. The array is kept by reference,
            // so the Set methods write into the caller's array.
            ThreadPriorities.SetPriorities(threadPriorities);
        }

        /// <summary>
        /// Puts the current thread to sleep for the specified amount of time.
        /// </summary>
        /// <param name="ms"></param>
        public static void Sleep(int ms)
        {
            if (sleep == null)
                throw new NullReferenceException(Strings.ThreadingNotInitialized);
            sleep(ms);
        }

        /// <summary>
        /// Suspends the current thread for the number of time specified by iterations.
        /// </summary>
        /// <param name="iterations"></param>
        public static void SpinWait(int iterations)
        {
            if (spinWait == null)
                throw new NullReferenceException(Strings.ThreadingNotInitialized);
            spinWait(iterations);
        }

        /// <summary>
        /// Gets or sets a value that indicates the scheduling priority of a thread.
        /// </summary>
        public int Priority
        {
            get
            {
                return thread.Priority;
            }
            set
            {
                thread.Priority = value;
            }
        }

        /// <summary>
        /// Gets a value indicating the execution status of the current Thread.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return thread.IsAlive;
            }
        }

        /// <summary>
        /// Gets the integer identifier assigned to the managed thread.
        /// </summary>
        public int ThreadId
        {
            get
            {
                return thread.ThreadId;
            }
        }

        /// <summary>
        /// Gets or sets a value indicting whether or not the current Thread is a background thread.
        /// </summary>
        public bool IsBackground
        {
            get
            {
                return thread.IsBackground;
            }
            set
            {
                thread.IsBackground = value;
            }
        }

        /// <summary>
        /// Gets a wrapper for internal thread implementation.
        /// </summary>
        public object InternalThead
        {
            get
            {
                return thread.InternalThead;
            }
        }

        /// <summary>
        /// Causes the operating system to change the state of the current instance to ThreadState.Running.
        /// </summary>
        public void Start()
        {
            thread.Start();
        }

        /// <summary>
        /// Raises a ThreadAbortException in the thread on which it is invoked, to begin the process of terminating the thread.
        /// </summary>
        public void Abort()
        {
            thread.Abort();
        }

        /// <summary>
        /// Compare two PsThread objects for equality
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(PSThread a, PSThread b)
        {
            // The order matters: same reference, then null, then same internal thread object, then
            // ThreadId. Two wrappers around different internal objects that both report ThreadId 7
            // compare equal. Two wrappers whose internal threads are both null also compare equal,
            // because the third check passes.
            if (ReferenceEquals(a, b))
                return true;

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
                return false;

            // If the internal threads are equal, both are equal
            if (a.InternalThead == b.InternalThead)
                return true;

            // This is reached only when the internal threads differ. A null on either side means
            // unequal, without reading ThreadId.
            if (((object)a.InternalThead == null) || ((object)b.InternalThead == null))
                return false;

            return (a.ThreadId == b.ThreadId);
        }

        /// <summary>
        /// Compare two PsThread objects for inequality
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(PSThread a, PSThread b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current Thread instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            PSThread other = obj as PSThread;
            if ((object)other != null)
                return this == other;
            return InternalThead.Equals(obj);
        }

        /// <summary>
        /// Gets the internal thread's hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash follows the internal thread, so this throws if InternalThead is null.
            return InternalThead.GetHashCode();
        }

        ///<summary>
        /// Provides values defining the ideal thread priorities.
        /// </summary>
        public static class ThreadPriorities
        {
            /// <summary>
            /// These are the defaults until Init. Index 0 is Highest, through index 4, which is
            /// Lowest.
            /// </summary>
            static int[] ThreadPriority = { 0, 1, 2, 3, 4 };

            internal static void SetPriorities(int[] priorities)
            {
                // Exactly five entries are required, in the order Highest, AboveNormal, Normal,
                // BelowNormal, Lowest.
                if (priorities.Length != 5)
                {
                    throw new ArgumentException(Strings.PleaseProvideValuesForAllFieldsInThe);
                }
                ThreadPriority = priorities;
            }

            /// <summary>
            /// Highest thread priority
            /// </summary>
            public static int Highest
            {
                get { return ThreadPriority[0]; }
            }

            /// <summary>
            /// This writes into the current array, which after Init is the one passed in.
            /// </summary>
            internal static void SetHighest(int value)
            {
                ThreadPriority[0] = value;
            }

            /// <summary>
            /// Above normal thread priority
            /// </summary>
            public static int AboveNormal
            {
                get { return ThreadPriority[1]; }
            }

            internal static void SetAboveNormal(int value)
            {
                ThreadPriority[1] = value;
            }

            /// <summary>
            /// Normal thread priority
            /// </summary>
            public static int Normal
            {
                get { return ThreadPriority[2]; }
            }

            internal static void SetNormal(int value)
            {
                ThreadPriority[2] = value;
            }

            /// <summary>
            /// Below normal thread priority
            /// </summary>
            public static int BelowNormal
            {
                get { return ThreadPriority[3]; }
            }

            internal static void SetBelowNormal(int value)
            {
                ThreadPriority[3] = value;
            }

            /// <summary>
            /// Lowest thread priority
            /// </summary>
            public static int Lowest
            {
                get { return ThreadPriority[4]; }
            }

            internal static void SetLowest(int value)
            {
                ThreadPriority[4] = value;
            }
        }
    }
}
