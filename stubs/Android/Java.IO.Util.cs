// Stand-in for Mono.Android's Java.IO and Java.Util (IOException, File, UUID) and the Java side of
// java.util.ArrayList that bindings create through JNI.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.StandIn;

namespace Java.IO
{
    [Register("java/io/IOException", DoNotGenerateAcw = true)]
    public partial class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        protected IOException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool IsDirectory => System.IO.Directory.Exists(Path);
        /// <summary>
        /// Always reports true and throws if creation fails, whereas Java's mkdirs returns false
        /// both on failure and when the directory already existed.
        /// </summary>
        public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed partial class UUID : Java.Lang.Object
    {
        readonly Guid value;
        UUID(Guid g) { value = g; }
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is UUID u && u.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    /// <summary>The Java side of java.util.ArrayList (and AbstractCollection's methods on it).</summary>
    [JavaClass("java/util/ArrayList")]
    public sealed partial class JavaArrayList
    {
        readonly List<object> items = new List<object>();
        public JavaArrayList() { }
        public bool Add(object e) { items.Add(e); return true; }
        public bool Remove(object o) => items.Remove(o);
        public bool Contains(object o) => items.Contains(o);
        public object Get(int index) => items[index];
        public int Size() => items.Count;
        public void Clear() => items.Clear();
        public IReadOnlyList<object> Items => items;
    }
}
