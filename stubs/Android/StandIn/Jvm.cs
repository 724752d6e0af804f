// Stand-in for the Java VM behind Mono.Android's JNI layer: there is no Java here. Java objects are
// .NET objects; a handle (IntPtr) names one. Classes of Java libraries are served by .NET types marked
// [JavaClass("pkg/Name")] in assemblies named *.Jar (e.g. stubs/J2xx); their methods and fields are
// found by name and JNI signature. Objects of the stand-in's own Android classes are their own Java side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.StandIn
{
    /// <summary>Marks a .NET type as the Java side of the named Java class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string jniName) { JniName = jniName; }
        public string JniName { get; }
    }

    /// <summary>A Java class: its JNI name and the .NET type that holds its Java side.</summary>
    public sealed partial class JavaClass
    {
        internal JavaClass(string name, Type type) { Name = name; Type = type; }
        public string Name { get; }
        public Type Type { get; }
        public override string ToString() => Name;
    }

    /// <summary>Instance of a Java class that no stand-in serves: holds its fields only.</summary>
    public sealed partial class JavaObject
    {
        public JavaObject(JavaClass cls) { Class = cls; }
        public JavaClass Class { get; }
        public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
    }

    internal sealed partial class MemberId
    {
        public JavaClass Class; public string Name; public string Signature; public bool Static;
    }

    /// <summary>Thrown into the caller when the Java side throws (as JNI's pending exception would).</summary>
    public sealed partial class JavaMemberNotFoundException : Exception
    {
        public JavaMemberNotFoundException(string msg) : base(msg) { }
    }

    public static partial class Jvm
    {
        static readonly object gate = new object();
        static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        static readonly Dictionary<object, IntPtr> stable = new Dictionary<object, IntPtr>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<object, Java.Interop.IJavaPeerable> peers = new Dictionary<object, Java.Interop.IJavaPeerable>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static long next = 0x10000;

        // ---- handles ----

        /// <summary>The one handle of a Java object (made on first use).</summary>
        public static IntPtr Ref(object o)
        {
            if (o == null) return IntPtr.Zero;
            var ph = ExplicitHandle(o);
            if (ph != IntPtr.Zero) return ph; // a binding peer: its Java object is the one its handle names
            // Strings and arrays get a fresh handle on each call. Any other object keeps one
            // handle for good, which Delete never frees, so equal handles mean one object, whereas
            // JNI hands out a separate local reference each time.
            if (o is string || o is Array) return NewRef(o);
            lock (gate)
            {
                if (stable.TryGetValue(o, out var h)) return h;
                h = new IntPtr(++next);
                stable[o] = h; objects[h] = o;
                return h;
            }
        }

        /// <summary>A new handle of its own (strings and arrays, which JNI copies), freed by Delete.</summary>
        public static IntPtr NewRef(object o)
        {
            if (o == null) return IntPtr.Zero;
            lock (gate) { var h = new IntPtr(++next); objects[h] = o; return h; }
        }

        public static object Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero) return null;
            lock (gate)
            {
                if (objects.TryGetValue(handle, out var o)) return o;
            }
            throw new ArgumentException("stale JNI handle 0x" + handle.ToString("x"));
        }

        /// <summary>DeleteLocalRef: only the handles of strings and arrays are freed.</summary>
        public static void Delete(IntPtr handle)
        {
            if (handle == IntPtr.Zero) return;
            lock (gate)
            {
                if (objects.TryGetValue(handle, out var o) && !stable.ContainsKey(o)) objects.Remove(handle);
            }
        }

        /// <summary>The Java object a managed object stands for (itself, or the Java side of a binding peer).</summary>
        public static object JavaSide(object managed)
        {
            var h = ExplicitHandle(managed);
            return h != IntPtr.Zero ? Deref(h) : managed;
        }

        static IntPtr ExplicitHandle(object o) => o is Java.Lang.Object jo ? jo.peerHandle : o is Java.Lang.Throwable t ? t.peerHandle : IntPtr.Zero;

        internal static void SetPeer(IntPtr handle, Java.Interop.IJavaPeerable peer)
        {
            if (handle == IntPtr.Zero) return;
            var o = Deref(handle);
            lock (gate) { if (!ReferenceEquals(o, peer)) peers[o] = peer; }
        }

        /// <summary>Managed object for a handle: the object itself, or the peer of type wanted (made on first use).</summary>
        public static object GetPeer(IntPtr handle, Type wanted)
        {
            var o = Deref(handle);
            if (o == null) return null;
            if (wanted == null || wanted.IsInstanceOfType(o)) return o;
            lock (gate)
            {
                if (peers.TryGetValue(o, out var p) && wanted.IsInstanceOfType(p)) return p;
            }
            var t = wanted;
            if (t.IsInterface || t.IsAbstract)
            {
                var inv = t.Assembly.GetType(t.FullName + "Invoker");
                if (inv == null) throw new InvalidCastException($"no peer of {wanted} for {o.GetType()}");
                t = inv;
            }
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (ctor == null) throw new InvalidCastException($"{t} has no (IntPtr, JniHandleOwnership) constructor");
            var peer = ctor.Invoke(new object[] { Ref(o), Android.Runtime.JniHandleOwnership.DoNotTransfer });
            lock (gate) { peers[o] = (Java.Interop.IJavaPeerable)peer; }
            return peer;
        }

        // ---- classes ----

        public static JavaClass FindClass(string jniName, Type hint = null)
        {
            jniName = jniName.Replace('.', '/');
            lock (gate)
            {
                if (classes.TryGetValue(jniName, out var c)) return c;
            }
            ScanLibraries(hint);
            lock (gate)
            {
                if (!classes.TryGetValue(jniName, out var c))
                {
                    var builtin = BuiltinType(jniName);
                    // An unknown name never fails here. It gets a class whose objects are bare
                    // JavaObject field bags, whereas JNI's FindClass raises NoClassDefFoundError.
                    classes[jniName] = c = new JavaClass(jniName, builtin ?? typeof(JavaObject));
                }
                return c;
            }
        }

        static Type BuiltinType(string jniName)
        {
            // the stand-in's own classes: android/content/Context -> Android.Content.Context
            var parts = jniName.Split('/');
            if (parts.Length < 2) return null;
            var ns = string.Join(".", parts.Take(parts.Length - 1).Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));
            return typeof(Jvm).Assembly.GetType(ns + "." + parts[^1].Replace('$', '+'));
        }

        public static JavaClass ClassOf(object javaObject)
        {
            if (javaObject is JavaObject jo) return jo.Class;
            var t = javaObject.GetType();
            for (var x = t; x != null; x = x.BaseType)
            {
                var a = x.GetCustomAttribute<JavaClassAttribute>();
                if (a != null) return FindClass(a.JniName);
            }
            return FindClass(JniNameOf(t));
        }

        public static string JniNameOf(Type t)
        {
            var reg = t.GetCustomAttributes(false).OfType<Android.Runtime.RegisterAttribute>().FirstOrDefault();
            if (reg != null && reg.Name.Contains('/')) return reg.Name;
            var a = t.GetCustomAttribute<JavaClassAttribute>();
            if (a != null) return a.JniName;
            var ns = (t.Namespace ?? "").ToLowerInvariant().Replace('.', '/');
            return (ns.Length > 0 ? ns + "/" : "") + (t.DeclaringType != null ? t.DeclaringType.Name + "$" : "") + t.Name;
        }

        /// <summary>Registers the [JavaClass] types of loaded assemblies and of the *.Jar assemblies beside the program.</summary>
        static void ScanLibraries(Type hint)
        {
            var dirs = new HashSet<string> { AppContext.BaseDirectory };
            if (hint != null && !string.IsNullOrEmpty(hint.Assembly.Location)) dirs.Add(Path.GetDirectoryName(hint.Assembly.Location));
            foreach (var dir in dirs)
            {
                foreach (var file in Directory.GetFiles(dir, "*.Jar.dll"))
                {
                    try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (Exception) { }
                }
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                lock (gate) { if (!scanned.Add(asm)) continue; }
                if (asm.IsDynamic || (!asm.GetName().Name.EndsWith(".Jar") && asm != typeof(Jvm).Assembly)) continue;
                foreach (var t in asm.GetTypes())
                {
                    var a = t.GetCustomAttribute<JavaClassAttribute>();
                    if (a != null) lock (gate) { classes[a.JniName] = new JavaClass(a.JniName, t); }
                }
            }
        }

        // ---- members ----

        internal static IntPtr MemberIdHandle(JavaClass cls, string name, string sig, bool isStatic)
            => NewRef(new MemberId { Class = cls, Name = name, Signature = sig, Static = isStatic });

        internal static MemberId Member(IntPtr id) => (MemberId)Deref(id);

        /// <summary>Splits "name.(sig)R" or "name.Sig" into name and signature.</summary>
        public static (string name, string sig) SplitId(string id)
        {
            var dot = id.IndexOf('.');
            return (id.Substring(0, dot), id.Substring(dot + 1));
        }

        public static List<string> ParameterTypes(string sig)
        {
            var list = new List<string>();
            int i = sig.IndexOf('(') + 1, end = sig.IndexOf(')');
            while (i < end)
            {
                int s = i;
                while (sig[i] == '[') i++;
                if (sig[i] == 'L') i = sig.IndexOf(';', i);
                i++;
                list.Add(sig.Substring(s, i - s));
            }
            return list;
        }

        public static string ReturnType(string sig) => sig.Substring(sig.IndexOf(')') + 1);

        static Type ClrType(string d) => d switch
        {
            "Z" => typeof(bool), "B" => typeof(sbyte), "C" => typeof(char), "S" => typeof(short), "I" => typeof(int),
            "J" => typeof(long), "F" => typeof(float), "D" => typeof(double), "V" => typeof(void),
            "Ljava/lang/String;" => typeof(string), "[B" => typeof(byte[]), "[I" => typeof(int[]),
            "[S" => typeof(short[]), "[J" => typeof(long[]), "[Z" => typeof(bool[]), "[C" => typeof(char[]),
            _ => null,
        };

        internal static unsafe object[] ReadArgs(string sig, Java.Interop.JniArgumentValue* args)
        {
            var ps = ParameterTypes(sig);
            var r = new object[ps.Count];
            for (int i = 0; i < ps.Count; i++) r[i] = FromJni(ps[i], args[i]);
            return r;
        }

        internal static object[] ReadArgs(string sig, Android.Runtime.JValue[] args)
        {
            var ps = ParameterTypes(sig);
            var r = new object[ps.Count];
            for (int i = 0; i < ps.Count; i++) r[i] = FromJni(ps[i], new Java.Interop.JniArgumentValue(args[i].L) { Bits = args[i].J });
            return r;
        }

        static object FromJni(string d, Java.Interop.JniArgumentValue v) => d[0] switch
        {
            'Z' => v.Bits != 0, 'B' => (sbyte)v.Bits, 'C' => (char)v.Bits, 'S' => (short)v.Bits, 'I' => (int)v.Bits,
            'J' => v.Bits, 'F' => BitConverter.Int32BitsToSingle((int)v.Bits), 'D' => BitConverter.Int64BitsToDouble(v.Bits),
            _ => Deref(v.L),
        };

        /// <summary>Calls the Java method name/sig on target (null: static of cls) and returns its result as a .NET value.</summary>
        public static object Invoke(JavaClass cls, object target, string name, string sig, object[] args)
        {
            var type = target != null ? target.GetType() : cls.Type;
            var m = FindMethod(type, name, sig, target == null);
            // A missing method surfaces only at call time, as JavaMemberNotFoundException, rather
            // than as NoSuchMethodError when the id is fetched.
            if (m == null) throw new JavaMemberNotFoundException($"{cls?.Name ?? type.Name}.{name}{sig} has no Java side in the stand-in");
            try
            {
                return m.Invoke(target, Coerce(m.GetParameters(), args));
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static object[] Coerce(ParameterInfo[] ps, object[] args)
        {
            var r = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var a = args[i];
                var pt = ps[i].ParameterType;
                if (a != null && !pt.IsInstanceOfType(a))
                {
                    Java.Interop.IJavaPeerable peer = null;
                    lock (gate) { if (!(a is Java.Interop.IJavaPeerable)) peers.TryGetValue(a, out peer); }
                    if (peer != null && pt.IsInstanceOfType(peer)) a = peer;
                    else if (pt.IsPrimitive && a.GetType().IsPrimitive) a = Convert.ChangeType(a is sbyte sb ? (object)(int)sb : a, pt);
                }
                r[i] = a;
            }
            return r;
        }

        static MethodBase FindMethod(Type type, string name, string sig, bool isStatic)
        {
            var ps = ParameterTypes(sig);
            var flags = BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            // Names match ignoring case and the return type in sig is not compared. An exact match
            // on the listed types wins; otherwise the first candidate whose primitive and
            // non-primitive positions line up is used, so JNI's exact GetMethodID lookup is only
            // approximated.
            IEnumerable<MethodBase> cands = name == "<init>"
                ? type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                : type.GetMethods(flags | BindingFlags.FlattenHierarchy).Where(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            MethodBase loose = null;
            foreach (var m in cands)
            {
                var mp = m.GetParameters();
                if (mp.Length != ps.Count) continue;
                bool exact = true, ok = true;
                for (int i = 0; i < ps.Count; i++)
                {
                    var want = ClrType(ps[i]);
                    if (want != null && mp[i].ParameterType != want) { exact = false; if (want.IsPrimitive != mp[i].ParameterType.IsPrimitive) ok = false; }
                    if (want == null && mp[i].ParameterType.IsPrimitive) ok = false;
                }
                if (exact && ok) return m;
                if (ok) loose ??= m;
            }
            return loose;
        }

        public static object Construct(JavaClass cls, string sig, object[] args)
        {
            if (cls.Type == typeof(JavaObject)) return new JavaObject(cls);
            var c = FindMethod(cls.Type, "<init>", sig, false) as ConstructorInfo;
            if (c == null)
                throw new JavaMemberNotFoundException($"{cls.Name}.<init>{sig} has no Java side in the stand-in");
            return c.Invoke(Coerce(c.GetParameters(), args));
        }

        // ---- fields ----

        public static object GetField(JavaClass cls, object target, string name)
        {
            // A field that was never set reads as null rather than failing, unlike GetFieldID on a
            // field the class lacks.
            if (target is JavaObject jo) { jo.Fields.TryGetValue(name, out var v); return v; }
            var (f, p) = FindField(target?.GetType() ?? cls.Type, name, target == null);
            if (f != null) return f.GetValue(target);
            if (p != null) return p.GetValue(target);
            // An unknown static field is kept in statics under the class and field name instead of
            // raising NoSuchFieldError, so it reads null until it is set.
            if (target == null) { lock (gate) { statics.TryGetValue(cls.Name + "." + name, out var v); return v; } }
            throw new JavaMemberNotFoundException($"{cls?.Name}.{name} has no Java side in the stand-in");
        }

        public static void SetField(JavaClass cls, object target, string name, object value)
        {
            if (target is JavaObject jo) { jo.Fields[name] = value; return; }
            var (f, p) = FindField(target?.GetType() ?? cls.Type, name, target == null);
            if (f != null) { f.SetValue(target, Coerce(f.FieldType, value)); return; }
            if (p != null) { p.SetValue(target, Coerce(p.PropertyType, value)); return; }
            if (target == null) { lock (gate) { statics[cls.Name + "." + name] = value; } return; }
            throw new JavaMemberNotFoundException($"{cls?.Name}.{name} has no Java side in the stand-in");
        }

        static readonly Dictionary<string, object> statics = new Dictionary<string, object>();

        static object Coerce(Type t, object v)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            lock (gate) { if (peers.TryGetValue(v, out var p) && t.IsInstanceOfType(p)) return p; }
            return Convert.ChangeType(v, t);
        }

        static (FieldInfo, PropertyInfo) FindField(Type type, string name, bool isStatic)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (f != null) return (f, null);
                // Properties also stand in for Java fields and are matched ignoring case, while
                // fields need the exact name.
                var p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase);
                if (p != null) return (null, p);
            }
            return (null, null);
        }

        // ---- values back to JNI ----

        public static long ToBits(object v) => v switch
        {
            null => 0, bool b => b ? 1 : 0, sbyte sb => sb, byte by => (sbyte)by, char c => c, short s => s, int i => i,
            long l => l, float f => BitConverter.SingleToInt32Bits(f), double d => BitConverter.DoubleToInt64Bits(d),
            _ => Convert.ToInt64(v),
        };

        // ---- arrays ----

        public static IntPtr NewArray(Array managed)
        {
            if (managed == null) return IntPtr.Zero;
            var et = managed.GetType().GetElementType();
            if (et.IsPrimitive || et == typeof(string)) return NewRef(managed.Clone());
            var r = new object[managed.Length];
            for (int i = 0; i < r.Length; i++)
            {
                var e = managed.GetValue(i);
                r[i] = e is Array a && !(e is string) ? Deref(NewArray(a)) : JavaSide(e);
            }
            return NewRef(r);
        }

        public static Array GetArray(IntPtr handle, Type elementType)
        {
            var src = Deref(handle) as Array;
            if (src == null) return null;
            var et = src.GetType().GetElementType();
            if (et == elementType || (elementType.IsPrimitive && et.IsPrimitive)) return (Array)src.Clone();
            var r = Array.CreateInstance(elementType, src.Length);
            for (int i = 0; i < r.Length; i++) r.SetValue(ToManaged(src.GetValue(i), elementType), i);
            return r;
        }

        static object ToManaged(object javaValue, Type t)
        {
            if (javaValue == null || t.IsInstanceOfType(javaValue)) return javaValue;
            if (javaValue is Array a && t.IsArray) { var h = NewRef(a); try { return GetArray(h, t.GetElementType()); } finally { Delete(h); } }
            return GetPeer(Ref(javaValue), t);
        }

        public static void CopyArray(IntPtr src, Array dest)
        {
            if (dest == null) return;
            var a = Deref(src) as Array;
            var et = dest.GetType().GetElementType();
            for (int i = 0; i < Math.Min(a.Length, dest.Length); i++)
            {
                var v = a.GetValue(i);
                dest.SetValue(et.IsPrimitive && v != null && v.GetType() != et ? Convert.ChangeType(v, et) : ToManaged(v, et), i);
            }
        }

        public static void CopyArray(Array src, IntPtr dest)
        {
            if (src == null) return;
            var a = Deref(dest) as Array;
            var et = a.GetType().GetElementType();
            for (int i = 0; i < Math.Min(a.Length, src.Length); i++)
            {
                var v = src.GetValue(i);
                a.SetValue(et.IsPrimitive ? v : (v is Array arr ? Deref(NewArray(arr)) : JavaSide(v)), i);
            }
        }
    }
}
