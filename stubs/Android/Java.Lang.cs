// Stand-in for Mono.Android's Java.Lang: Object (the managed peer base), Throwable, Class, Thread,
// Runnable. A stand-in object is its own Java side; a binding peer names its Java side by handle.
using System;
using Android.Runtime;
using Android.StandIn;
using Java.Interop;

namespace Java.Lang
{
    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();
        char CharAt(int index);
    }

    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public partial class Object : IJavaObject, IJavaPeerable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
        internal IntPtr peerHandle;

        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero) SetHandle(handle, transfer);
        }

        public IntPtr Handle => peerHandle != IntPtr.Zero ? peerHandle : Jvm.Ref(this);
        public JniObjectReference PeerReference => new JniObjectReference(Handle);
        public virtual JniPeerMembers JniPeerMembers => _members;
        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;
        protected virtual Type ThresholdType => GetType();
        public Class Class => Class.FromType(GetType());

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            // The ownership argument is ignored. Mono.Android uses it to delete or keep the
            // incoming local reference and to make a global one, while here the handle is stored
            // as given.
            peerHandle = value;
            Jvm.SetPeer(value, this);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
            => handle == IntPtr.Zero ? null : (T)Jvm.GetPeer(handle, typeof(T));

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class
            => GetObject<T>(handle, transfer);

        public static object GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
            => handle == IntPtr.Zero ? null : Jvm.GetPeer(handle, type);

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Empty here. In Mono.Android, disposing a peer releases its global reference and sets
        /// Handle to zero, but here the peer stays registered and usable after Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public virtual string ToString(bool unused) => ToString();

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(long value) => new Long(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => ((Integer)value).IntValue();
        public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();
        public static explicit operator double(Object value) => ((Double)value).DoubleValue();
        public static explicit operator float(Object value) => ((Float)value).FloatValue();
        public static explicit operator long(Object value) => ((Long)value).LongValue();
    }

    /// <summary>java.lang.String as an object (ICharSequence).</summary>
    public sealed partial class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    /// <summary>java.lang.StringBuffer: a synchronized StringBuilder.</summary>
    public sealed partial class StringBuffer : Object, ICharSequence
    {
        readonly System.Text.StringBuilder sb = new System.Text.StringBuilder();
        public StringBuffer Append(string s) { lock (sb) sb.Append(s); return this; }
        public StringBuffer Delete(int start, int end) { lock (sb) sb.Remove(start, System.Math.Min(end, sb.Length) - start); return this; }
        public int Length() { lock (sb) return sb.Length; }
        public char CharAt(int index) { lock (sb) return sb[index]; }
        public override string ToString() { lock (sb) return sb.ToString(); }
    }

    public sealed partial class Integer : Object
    {
        readonly int v; public Integer(int v) { this.v = v; }
        public int IntValue() => v; public override string ToString() => v.ToString();
        public override bool Equals(object o) => o is Integer i && i.v == v; public override int GetHashCode() => v;
    }
    public sealed partial class Long : Object
    {
        readonly long v; public Long(long v) { this.v = v; }
        public long LongValue() => v; public override string ToString() => v.ToString();
        public override bool Equals(object o) => o is Long i && i.v == v; public override int GetHashCode() => v.GetHashCode();
    }
    public sealed partial class Boolean : Object
    {
        readonly bool v; public Boolean(bool v) { this.v = v; }
        public bool BooleanValue() => v; public override string ToString() => v ? "true" : "false";
        public override bool Equals(object o) => o is Boolean i && i.v == v; public override int GetHashCode() => v.GetHashCode();
    }
    public sealed partial class Double : Object
    {
        readonly double v; public Double(double v) { this.v = v; }
        /// <summary>
        /// Java prints whole doubles with a fractional part, so 1.0 gives "1.0", but the invariant
        /// .NET format gives "1". Likewise 1e20 gives "1.0E20" in Java against "1E+20" here.
        /// </summary>
        public double DoubleValue() => v; public override string ToString() => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object o) => o is Double i && i.v.Equals(v); public override int GetHashCode() => v.GetHashCode();
    }
    public sealed partial class Float : Object
    {
        readonly float v; public Float(float v) { this.v = v; }
        public float FloatValue() => v; public override string ToString() => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object o) => o is Float i && i.v.Equals(v); public override int GetHashCode() => v.GetHashCode();
    }

    public sealed partial class Class : Object
    {
        Class(Type type) { Type = type; }
        public Type Type { get; }
        public string Name => Jvm.JniNameOf(Type).Replace('/', '.');
        public static Class FromType(Type type) => new Class(type);
        public override bool Equals(object obj) => obj is Class c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
    }

    public sealed partial class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action handler) { action = handler; }
        public void Run() => action?.Invoke();
    }

    /// <summary>java.lang.Throwable is a .NET exception in Mono.Android.</summary>
    [Register("java/lang/Throwable", DoNotGenerateAcw = true)]
    public partial class Throwable : System.Exception, IJavaObject, IJavaPeerable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Throwable", typeof(Throwable));
        internal IntPtr peerHandle;

        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, Throwable cause) : base(message, cause) { }
        public Throwable(IntPtr handle, JniHandleOwnership transfer) { if (handle != IntPtr.Zero) SetHandle(handle, transfer); }

        public IntPtr Handle => peerHandle != IntPtr.Zero ? peerHandle : Jvm.Ref(this);
        public JniObjectReference PeerReference => new JniObjectReference(Handle);
        public virtual JniPeerMembers JniPeerMembers => _members;
        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;
        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            peerHandle = value;
            Jvm.SetPeer(value, this);
        }

        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
        public void Dispose() { }
    }

    [Register("java/lang/Exception", DoNotGenerateAcw = true)]
    public partial class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public partial class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public partial class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public partial class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public partial class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public partial class Error : Throwable
    {
        public Error() { }
        public Error(string message) : base(message) { }
    }

    public partial class OutOfMemoryError : Error
    {
        public OutOfMemoryError() { }
        public OutOfMemoryError(string message) : base(message) { }
    }

    /// <summary>java.lang.Thread on a .NET thread.</summary>
    [Register("java/lang/Thread", DoNotGenerateAcw = true)]
    public partial class Thread : Object, IRunnable
    {
        System.Threading.Thread thread;
        readonly IRunnable target;
        readonly Action action;

        public Thread() { }
        public Thread(IRunnable runnable) { target = runnable; }
        public Thread(Action runHandler) { action = runHandler; }
        protected Thread(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void Run()
        {
            if (target != null) target.Run();
            else action?.Invoke();
        }

        /// <summary>
        /// Each call starts a new background .NET thread. Java throws IllegalThreadStateException
        /// on a second Start and makes non-daemon threads by default, which keep the process alive.
        /// </summary>
        public virtual void Start()
        {
            thread = new System.Threading.Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public bool IsAlive => thread?.IsAlive == true;
        volatile bool interrupted;
        public virtual void Interrupt() { interrupted = true; thread?.Interrupt(); }
        public void Join() => thread?.Join();
        /// <summary>
        /// A zero timeout differs: Java's join(0) waits until the thread ends, while .NET's Join(0)
        /// returns at once.
        /// </summary>
        public void Join(long millis) => thread?.Join((int)millis);
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
        /// <summary>
        /// Returns a fresh, never-started Thread on each call rather than the running thread's
        /// object, so two calls give different objects and IsAlive is false.
        /// </summary>
        public static Thread CurrentThread() => new Thread();
    }
}
