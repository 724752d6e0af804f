namespace CalnoRen.DataFiles
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Old method file (.psmt or .pssm): what the time and the scan method files share.
    /// </summary>
    public abstract class OldMethodFile : MethodFile
    {
        private Method method;

        protected OldMethodFile() { }

        protected OldMethodFile(Method method, bool includeCorrosionVars)
        {
            HandleAsCorrosionMethod = includeCorrosionVars;
            this.method = method;
            RefreshMethod();
        }

        protected OldMethodFile(StreamReader file, string fileName, bool includeCorrosionVars) : base(file, fileName, includeCorrosionVars) { }

        public override Method Method
        {
            get => method;
            set { method = value; RefreshMethod(); }
        }

        internal override void ReadTechniqueData(StreamReader file) => OldMethodFileHelper.Read(this, file);

        [System.Obsolete]
        public override void Save(string filename) => OldMethodFileHelper.Save(this, filename);

        protected override void RefreshMethod()
        {
            base.RefreshMethod();
            OldMethodFileHelper.KeepMethodMembers(this);
        }
    }

    /// <summary>
    /// Old method file (.psmt) of a time method.
    /// </summary>
    public class TimeMethodFile : OldMethodFile
    {
        public TimeMethodFile() { }

        public TimeMethodFile(TimeMethod method) : this(method, false) { }

        public TimeMethodFile(TimeMethod method, bool includeCorrosionVars) : base(method, includeCorrosionVars) { }

        public TimeMethodFile(StreamReader file, string fileName, bool includeCorrosionVars) : base(file, fileName, includeCorrosionVars) { }
    }

    /// <summary>
    /// Old method file (.pssm) of a scan method.
    /// </summary>
    public class ScanMethodFile : OldMethodFile
    {
        public ScanMethodFile() { }

        public ScanMethodFile(ScanMethod method) : this(method, false) { }

        public ScanMethodFile(ScanMethod method, bool includeCorrosionVars) : base(method, includeCorrosionVars) { }

        public ScanMethodFile(StreamReader file, string fileName, bool includeCorrosionVars) : base(file, fileName, includeCorrosionVars) { }
    }

    internal static class OldMethodFileHelper
    {
        /// <summary>
        /// Reads the method parameters that follow the technique line.
        /// </summary>
        internal static void Read(MethodFile file, StreamReader reader)
        {
            file.ReadMethodFile(reader);
        }

        internal static void Save(MethodFile file, string filename)
        {
            using (var writer = new StreamWriter(filename, false, DataFile.DefaultEncoding))
                file.WriteMethodFile(writer);
        }

        /// <summary>
        /// Parameter slots whose name is no member of the method keep their value in the file
        /// object only.
        /// </summary>
        internal static void KeepMethodMembers(MethodFile file)
        {
            if (file.Method == null) return;
            var type = file.Method.GetType();
            for (int i = 0; i <= 10; i++)
            {
                if (!IsMember(type, file.EField[i])) file.EField[i] = string.Empty;
                if (!IsMember(type, file.tField[i])) file.tField[i] = string.Empty;
            }
        }

        private static bool IsMember(System.Type type, string name)
        {
            return !string.IsNullOrEmpty(name) && (type.GetRuntimeField(name) != null || type.GetRuntimeProperty(name) != null);
        }
    }
}
