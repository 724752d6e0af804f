// Stand-in for Mono.Android's Android.Runtime (JNIEnv, JValue, Register, ...): the JNI calls go to
// the stand-in JVM (Android.StandIn.Jvm) instead of a Java VM.
using System;
using Android.StandIn;
using Java.Interop;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
    public sealed partial class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed partial class GeneratedEnumAttribute : Attribute { }

    public partial class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static partial class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged, without the exception-handling wrapper that Mono.Android
        /// adds.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    /// <summary>A jvalue for the JNIEnv.Call* methods.</summary>
    public struct JValue
    {
        public long J;
        public IntPtr L;
        public JValue(bool v) { J = v ? 1 : 0; L = IntPtr.Zero; }
        public JValue(sbyte v) { J = v; L = IntPtr.Zero; }
        public JValue(short v) { J = v; L = IntPtr.Zero; }
        public JValue(int v) { J = v; L = IntPtr.Zero; }
        public JValue(long v) { J = v; L = IntPtr.Zero; }
        public JValue(IntPtr v) { J = 0; L = v; }
        public JValue(IJavaObject v) { J = 0; L = v == null ? IntPtr.Zero : v.Handle; }
    }

    public static partial class JNIEnv
    {
        public static IntPtr FindClass(string classname) => Jvm.Ref(Jvm.FindClass(classname));
        public static IntPtr FindClass(Type type) => Jvm.Ref(Jvm.FindClass(Jvm.JniNameOf(type), type));

        static JavaClass Cls(IntPtr h) => (JavaClass)Jvm.Deref(h);

        public static IntPtr GetObjectClass(IntPtr jobject) => Jvm.Ref(Jvm.ClassOf(Jvm.Deref(jobject)));
        public static string GetClassNameFromInstance(IntPtr jobject) => Jvm.ClassOf(Jvm.Deref(jobject)).Name.Replace('/', '.');
        public static bool IsInstanceOf(IntPtr jobject, IntPtr jclass)
        {
            var o = Jvm.Deref(jobject);
            var c = Cls(jclass);
            return o != null && (c.Type.IsInstanceOfType(o) || Jvm.ClassOf(o) == c);
        }

        /// <summary>
        /// Global references are the same handle, and deleting one does nothing, unlike JNI, where
        /// NewGlobalRef returns a separate reference that lives until DeleteGlobalRef.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr jobject) => jobject;
        public static void DeleteGlobalRef(IntPtr jobject) { }
        public static void DeleteLocalRef(IntPtr jobject) => Jvm.Delete(jobject);
        public static IntPtr ToLocalJniHandle(IJavaObject value) => value == null ? IntPtr.Zero : value.Handle;

        public static IntPtr GetFieldID(IntPtr jclass, string name, string sig) => Jvm.MemberIdHandle(Cls(jclass), name, sig, false);
        public static IntPtr GetStaticFieldID(IntPtr jclass, string name, string sig) => Jvm.MemberIdHandle(Cls(jclass), name, sig, true);
        public static IntPtr GetMethodID(IntPtr jclass, string name, string sig) => Jvm.MemberIdHandle(Cls(jclass), name, sig, false);

        static IntPtr Obj(object v) => v is string || v is Array ? Jvm.NewRef(v) : Jvm.Ref(Jvm.JavaSide(v));

        public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr fieldId) => Obj(Jvm.GetField(Cls(jclass), null, Jvm.Member(fieldId).Name));
        public static IntPtr GetObjectField(IntPtr jobject, IntPtr fieldId)
        {
            var id = Jvm.Member(fieldId);
            return Obj(Jvm.GetField(id.Class, Jvm.Deref(jobject), id.Name));
        }
        public static void SetStaticField(IntPtr jclass, IntPtr fieldId, IntPtr value) => Jvm.SetField(Cls(jclass), null, Jvm.Member(fieldId).Name, Jvm.Deref(value));
        public static void SetField(IntPtr jobject, IntPtr fieldId, IntPtr value)
        {
            var id = Jvm.Member(fieldId);
            Jvm.SetField(id.Class, Jvm.Deref(jobject), id.Name, Jvm.Deref(value));
        }

        static object Call(IntPtr jobject, IntPtr methodId, JValue[] args)
        {
            var id = Jvm.Member(methodId);
            return Jvm.Invoke(id.Class, Jvm.Deref(jobject), id.Name, id.Signature, Jvm.ReadArgs(id.Signature, args ?? Array.Empty<JValue>()));
        }

        static unsafe object Call(IntPtr jobject, IntPtr methodId, JValue* args)
        {
            var n = Jvm.ParameterTypes(Jvm.Member(methodId).Signature).Count;
            var a = new JValue[n];
            for (int i = 0; i < n; i++) a[i] = args[i];
            return Call(jobject, methodId, a);
        }

        public static unsafe int CallIntMethod(IntPtr jobject, IntPtr methodId, JValue* args) => (int)Jvm.ToBits(Call(jobject, methodId, args));
        public static unsafe bool CallBooleanMethod(IntPtr jobject, IntPtr methodId, JValue* args) => (bool)Call(jobject, methodId, args);
        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr methodId, JValue* args) => Obj(Call(jobject, methodId, args));
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr methodId, params JValue[] args) => Obj(Call(jobject, methodId, args));
        public static int CallIntMethod(IntPtr jobject, IntPtr methodId, params JValue[] args) => (int)Jvm.ToBits(Call(jobject, methodId, args));
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr methodId, params JValue[] args) => (bool)Call(jobject, methodId, args);

        public static IntPtr CreateInstance(string jniClassName, string signature, params JValue[] args)
            => Jvm.Ref(Jvm.Construct(Jvm.FindClass(jniClassName), signature, Jvm.ReadArgs(signature, args ?? Array.Empty<JValue>())));
        public static IntPtr StartCreateInstance(Type type, string signature, params JValue[] args)
            => Jvm.Ref(Jvm.Construct(Jvm.FindClass(Jvm.JniNameOf(type), type), signature, Jvm.ReadArgs(signature, args ?? Array.Empty<JValue>())));
        public static IntPtr StartCreateInstance(string jniClassName, string signature, params JValue[] args) => CreateInstance(jniClassName, signature, args);
        /// <summary>
        /// Does nothing here; the object is already fully built by StartCreateInstance.
        /// </summary>
        public static void FinishCreateInstance(IntPtr instance, string signature, params JValue[] args) { }

        public static IntPtr NewString(string text) => Jvm.NewRef(text);
        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            var s = (string)Jvm.Deref(value);
            if (transfer != JniHandleOwnership.DoNotTransfer) Jvm.Delete(value);
            return s;
        }

        public static IntPtr NewArray(Array array) => Jvm.NewArray(array);
        public static IntPtr NewArray<T>(T[] array) => Jvm.NewArray(array);
        public static Array GetArray(IntPtr array, JniHandleOwnership transfer, Type elementType)
        {
            var r = Jvm.GetArray(array, elementType);
            if (transfer != JniHandleOwnership.DoNotTransfer) Jvm.Delete(array);
            return r;
        }
        public static T[] GetArray<T>(IntPtr array) => (T[])Jvm.GetArray(array, typeof(T));
        public static void CopyArray(IntPtr src, Array dest) => Jvm.CopyArray(src, dest);
        public static void CopyArray(Array src, IntPtr dest) => Jvm.CopyArray(src, dest);
    }
}
