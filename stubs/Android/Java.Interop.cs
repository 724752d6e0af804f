// Stand-in for Java.Interop (JniPeerMembers and friends): member calls of bindings go to the
// stand-in JVM (Android.StandIn.Jvm), which finds the Java side by name and JNI signature.
using System;
using Android.StandIn;

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
        JniObjectReference PeerReference { get; }
        JniPeerMembers JniPeerMembers { get; }
    }

    public enum JniObjectReferenceType { Invalid, Local, Global, WeakGlobal }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle, JniObjectReferenceType type = JniObjectReferenceType.Local) { Handle = handle; Type = type; }
        public IntPtr Handle { get; }
        public JniObjectReferenceType Type { get; }
        public bool IsValid => Handle != IntPtr.Zero;
    }

    /// <summary>One JNI argument (a jvalue): primitive bits or an object handle.</summary>
    public struct JniArgumentValue
    {
        /// <summary>
        /// The stub keeps two separate fields, whereas Java.Interop's JniArgumentValue is an 8-byte
        /// union whose members share one slot, so its size and layout differ from a real jvalue.
        /// </summary>
        public long Bits;
        public IntPtr L;
        public JniArgumentValue(bool v) { Bits = v ? 1 : 0; L = IntPtr.Zero; }
        public JniArgumentValue(sbyte v) { Bits = v; L = IntPtr.Zero; }
        public JniArgumentValue(char v) { Bits = v; L = IntPtr.Zero; }
        public JniArgumentValue(short v) { Bits = v; L = IntPtr.Zero; }
        public JniArgumentValue(int v) { Bits = v; L = IntPtr.Zero; }
        public JniArgumentValue(long v) { Bits = v; L = IntPtr.Zero; }
        public JniArgumentValue(float v) { Bits = BitConverter.SingleToInt32Bits(v); L = IntPtr.Zero; }
        public JniArgumentValue(double v) { Bits = BitConverter.DoubleToInt64Bits(v); L = IntPtr.Zero; }
        public JniArgumentValue(IntPtr v) { Bits = 0; L = v; }
        public JniArgumentValue(JniObjectReference v) { Bits = 0; L = v.Handle; }
        public JniArgumentValue(IJavaPeerable v) { Bits = 0; L = v == null ? IntPtr.Zero : v.PeerReference.Handle; }
    }

    public sealed partial class JniType
    {
        internal JniType(JavaClass cls) { Class = cls; }
        internal JavaClass Class { get; }
        public JniObjectReference PeerReference => new JniObjectReference(Jvm.Ref(Class), JniObjectReferenceType.Global);
        public string Name => Class.Name;
    }

    public partial class JniPeerMembers
    {
        readonly Lazy<JniType> type;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            type = new Lazy<JniType>(() => new JniType(Jvm.FindClass(jniPeerTypeName, managedPeerType)));
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
            InstanceFields = new JniInstanceFields(this);
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType => type.Value;
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniInstanceFields InstanceFields { get; }
        internal JavaClass Class => type.Value.Class;
    }

    public sealed unsafe partial class JniInstanceMethods
    {
        readonly JniPeerMembers m;
        internal JniInstanceMethods(JniPeerMembers members) { m = members; }

        object Call(string id, IJavaPeerable self, JniArgumentValue* args)
        {
            var (name, sig) = Jvm.SplitId(id);
            return Jvm.Invoke(m.Class, Jvm.JavaSide(self), name, sig, Jvm.ReadArgs(sig, args));
        }

        static JniObjectReference Obj(object v) => new JniObjectReference(v is string || v is Array ? Jvm.NewRef(v) : Jvm.Ref(Jvm.JavaSide(v)));

        public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
        {
            var cls = m.Class;
            var obj = Jvm.Construct(cls, constructorSignature, Jvm.ReadArgs(constructorSignature, parameters));
            return new JniObjectReference(Jvm.Ref(obj));
        }

        public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }

        public int InvokeVirtualInt32Method(string id, IJavaPeerable self, JniArgumentValue* a) => (int)Jvm.ToBits(Call(id, self, a));
        public bool InvokeVirtualBooleanMethod(string id, IJavaPeerable self, JniArgumentValue* a) => (bool)Call(id, self, a);
        public short InvokeVirtualInt16Method(string id, IJavaPeerable self, JniArgumentValue* a) => (short)Jvm.ToBits(Call(id, self, a));
        public sbyte InvokeVirtualSByteMethod(string id, IJavaPeerable self, JniArgumentValue* a) => (sbyte)Jvm.ToBits(Call(id, self, a));
        public long InvokeVirtualInt64Method(string id, IJavaPeerable self, JniArgumentValue* a) => Jvm.ToBits(Call(id, self, a));
        public void InvokeVirtualVoidMethod(string id, IJavaPeerable self, JniArgumentValue* a) => Call(id, self, a);
        public JniObjectReference InvokeVirtualObjectMethod(string id, IJavaPeerable self, JniArgumentValue* a) => Obj(Call(id, self, a));
        public bool InvokeAbstractBooleanMethod(string id, IJavaPeerable self, JniArgumentValue* a) => (bool)Call(id, self, a);
        public void InvokeAbstractVoidMethod(string id, IJavaPeerable self, JniArgumentValue* a) => Call(id, self, a);
    }

    public sealed unsafe partial class JniStaticMethods
    {
        readonly JniPeerMembers m;
        internal JniStaticMethods(JniPeerMembers members) { m = members; }

        object Call(string id, JniArgumentValue* args)
        {
            var (name, sig) = Jvm.SplitId(id);
            return Jvm.Invoke(m.Class, null, name, sig, Jvm.ReadArgs(sig, args));
        }

        public int InvokeInt32Method(string id, JniArgumentValue* a) => (int)Jvm.ToBits(Call(id, a));
        public JniObjectReference InvokeObjectMethod(string id, JniArgumentValue* a)
        {
            var v = Call(id, a);
            return new JniObjectReference(v is string || v is Array ? Jvm.NewRef(v) : Jvm.Ref(v));
        }
    }

    public sealed partial class JniInstanceFields
    {
        readonly JniPeerMembers m;
        internal JniInstanceFields(JniPeerMembers members) { m = members; }

        object Get(string id, IJavaPeerable self) => Jvm.GetField(m.Class, Jvm.JavaSide(self), Jvm.SplitId(id).name);
        void Set(string id, IJavaPeerable self, object v) => Jvm.SetField(m.Class, Jvm.JavaSide(self), Jvm.SplitId(id).name, v);

        public bool GetBooleanValue(string id, IJavaPeerable self) => Get(id, self) is bool b && b;
        public sbyte GetSByteValue(string id, IJavaPeerable self) => (sbyte)Jvm.ToBits(Get(id, self));
        public short GetInt16Value(string id, IJavaPeerable self) => (short)Jvm.ToBits(Get(id, self));
        public int GetInt32Value(string id, IJavaPeerable self) => (int)Jvm.ToBits(Get(id, self));
        public JniObjectReference GetObjectValue(string id, IJavaPeerable self)
        {
            var v = Get(id, self);
            return new JniObjectReference(v is string || v is Array ? Jvm.NewRef(v) : Jvm.Ref(v));
        }

        public void SetValue(string id, IJavaPeerable self, bool v) => Set(id, self, v);
        public void SetValue(string id, IJavaPeerable self, sbyte v) => Set(id, self, v);
        public void SetValue(string id, IJavaPeerable self, short v) => Set(id, self, v);
        public void SetValue(string id, IJavaPeerable self, int v) => Set(id, self, v);
        public void SetValue(string id, IJavaPeerable self, long v) => Set(id, self, v);
        public void SetValue(string id, IJavaPeerable self, JniObjectReference v) => Set(id, self, Jvm.Deref(v.Handle));
    }

    public static partial class JniEnvironment
    {
        public static partial class Monitors
        {
            /// <summary>
            /// Locks the managed object behind the handle with .NET's Monitor, whereas the real
            /// call enters the JNI monitor of the Java object. Here it excludes only other callers
            /// of these two methods and C# lock statements on that same object.
            /// </summary>
            public static void MonitorEnter(JniObjectReference instance) => System.Threading.Monitor.Enter(Jvm.Deref(instance.Handle));
            public static void MonitorExit(JniObjectReference instance) => System.Threading.Monitor.Exit(Jvm.Deref(instance.Handle));
        }
    }
}
