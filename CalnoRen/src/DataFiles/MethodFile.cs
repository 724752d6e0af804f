/*
 * Exposes a technique Method's settings as two fixed tables of 11 slots, E and t, and reads or
 * writes them as line-based text. RefreshMethod fills each slot's member name, label, unit and
 * limits. A slot with a member name is read and written on the Method through reflection by
 * GetMethodData and SetMethodData, while a slot with an empty name only lives in the private
 * eValues/tValues arrays. FromStream picks TimeMethodFile or ScanMethodFile by extension, or
 * otherwise by the technique number on the third line. The subclass constructor reads the notes
 * and technique and then calls ReadTechniqueData. WriteMethodFile and ReadMethodFile must agree on
 * the exact order of the lines that follow.
 */
namespace CalnoRen.DataFiles
{
    using CalnoRen;
    using CalnoRen.Techniques;
    using CalnoRen.Units;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// MethodFile (Old Fileformat)
    /// </summary>
    public abstract class MethodFile : DataFile
    {
        public string Filename;

        /// <summary>
        /// Contains the names of the method members for the electrical parameters 0-10
        /// </summary>
        public string[] EField = new string[11];

        /// <summary>
        /// Contains the names of the method members for the time parameters 0-10
        /// </summary>
        public string[] tField = new string[11];

        /// <summary>
        /// Display labels per slot; RefreshMethod only sets slots 5 to 7, plus the corrosion
        /// overrides.
        /// </summary>
        public string[] ELabel = new string[11];

        public string[] tLabel = new string[11];

        public string[] EUnit = new string[11];

        public string[] tUnit = new string[11];

        /// <summary>
        /// RefreshMethod sets limits for every slot: E from -4 to 4, t from 0 to 1600.
        /// </summary>
        public float[] EMin = new float[11];

        public float[] tMin = new float[11];

        public float[] EMax = new float[11];

        public float[] tMax = new float[11];

        /// <summary>
        /// When true, RefreshMethod adds the corrosion slots and uses the short labels "Start",
        /// "t1" and "t2".
        /// </summary>
        public bool HandleAsCorrosionMethod = false;

        protected MethodFile(StreamReader file, string fileName, bool handleAsCorrosionMethod)
        {
            // Set before ReadTechniqueData runs, so the subclass already sees the corrosion flag
            // while reading.
            HandleAsCorrosionMethod = handleAsCorrosionMethod;
            Filename = fileName;

            string notes1 = file.ReadLine();
            string notes2 = file.ReadLine();
            // The third line is the technique number. Convert.ToInt16 throws on non-numeric text
            // or values above 32767, and turns a null line into 0.
            Method = Method.FromTechniqueNumber(Convert.ToInt16(file.ReadLine()));
            ReadTechniqueData(file);

            // Notes are assigned after ReadTechniqueData, so any notes it set are replaced. Lines
            // "a" and "b" become "a" + NewLine + "b", while an empty first line gives just "b".
            Method.Notes = notes1;
            if (!string.IsNullOrEmpty(notes1))
                Method.Notes += Environment.NewLine;
            Method.Notes += notes2;
            Method.MethodFilename = fileName;
        }

        protected MethodFile()
        {
        }

        /// <summary>
        /// Holds values for slots without a member name; set_EValue also stores named slots here,
        /// but reads of named slots go to the Method.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] eValues = new float[11];
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float[] tValues = new float[11];

        /// <summary>
        /// Each subclass reads its own part of the stream, which starts right after the technique
        /// line.
        /// </summary>
        internal abstract void ReadTechniqueData(StreamReader file);

        /// <summary>
        /// Returns null when the technique's method is neither a TimeMethod nor a ScanMethod.
        /// </summary>
        public static MethodFile FromTechnique(int i, bool includeCorrosionVars)
        {
            Method method = Method.FromTechniqueNumber(i);
            if (method is TimeMethod)
                return new TimeMethodFile((TimeMethod)method, includeCorrosionVars);
            else if (method is ScanMethod)
                return new ScanMethodFile((ScanMethod)method, includeCorrosionVars);
            else
                return null;
        }

        public static MethodFile FromTechnique(Method method)
        {
            // A default method of the same technique becomes the base of the result; the given
            // method only supplies values.
            Method test = Method.FromTechniqueNumber(method.Technique);
            MethodFile mf;
            if (test is TimeMethod)
            {
                mf = new TimeMethodFile();
            }
            else
            {
                mf = new ScanMethodFile();
            }
            // mf wraps the given method only so its slot values can be read through the get_
            // accessors.
            mf.Method = method;
            MethodFile t;
            if (test is TimeMethod)
            {
                t = new TimeMethodFile((TimeMethod)test);
            }
            else
            {
                t = new ScanMethodFile((ScanMethod)test);
            }
            // Copies all 11 E and t slots through the slot tables, then copies the listed settings
            // one by one; any other setting keeps the default method's value.
            for (int i = 0; i < 11; i++)
            {
                t.set_EValue(i, mf.get_EValue(i));
                t.set_tValue(i, mf.get_tValue(i));
            }
            t.Method.ExtraValueMsk = method.ExtraValueMsk;
            t.Method.MuxMethod = method.MuxMethod;
            // The ranges are rebuilt from their CR bytes instead of sharing the source's range
            // objects.
            t.Method.Ranging.MinimumCurrentRange = CurrentRange.FromCRByte(method.Ranging.MinimumCurrentRange.CRbyte);
            t.Method.Ranging.MaximumCurrentRange = CurrentRange.FromCRByte(method.Ranging.MaximumCurrentRange.CRbyte);
            t.Method.Notes = method.Notes;
            t.Method.MinPeakWidth = method.MinPeakWidth;
            t.Method.MinPeakHeight = method.MinPeakHeight;
            t.Method.PeakWindow = method.PeakWindow;
            t.Method.SmoothLevel = method.SmoothLevel;
            return t;
        }

        public static MethodFile FromTechnique(int i)
        {
            Method method = Method.FromTechniqueNumber(i);
            if (method is TimeMethod)
                return new TimeMethodFile((TimeMethod)method);
            else if (method is ScanMethod)
                return new ScanMethodFile((ScanMethod)method);
            else
                return null;
        }

        public static MethodFile FromStream(StreamReader file, string filename)
        {
            return FromStream(file, filename, false);
        }

        public static MethodFile FromStream(StreamReader fileStream, string fileName, bool includeCorrosionVars)
        {
            // The extension check is case-insensitive: "X.PSSM" also opens as a ScanMethodFile.
            fileStream.BaseStream.Seek(0, SeekOrigin.Begin);
            string line;
            MethodFile methodFile;
            if (fileName.ToLower().EndsWith(TimeMethodExtension))
            {
                return new TimeMethodFile(fileStream, fileName, includeCorrosionVars);
            }
            else if (fileName.ToLower().EndsWith(ScanMethodExtension))
            {
                return new ScanMethodFile(fileStream, fileName, includeCorrosionVars);
            }
            // first 2 lines are notes, line 3 contains technique number.
            line = fileStream.ReadLine();
            line = fileStream.ReadLine();
            line = fileStream.ReadLine();
            int technique;
            try
            {
                // An empty or non-numeric third line becomes a FormatException that names the
                // file's extension.
                if (string.IsNullOrEmpty(line))
                    throw new Exception();
                technique = Convert.ToInt16(line);
            }
            catch (Exception)
            {
                throw new FormatException("Missing technique ID, filetype " + Path.GetExtension(fileName) + " is recognizable");
            }
            // The reader is rewound because the subclass constructor reads the notes and technique
            // line again.
            fileStream.BaseStream.Seek(0, SeekOrigin.Begin);
            // A technique number above 6, for example 7, opens a TimeMethodFile; 6 or lower opens
            // a ScanMethodFile.
            if (technique > 6)
            {
                methodFile = new TimeMethodFile(fileStream, fileName, includeCorrosionVars);
            }
            else
            {
                methodFile = new ScanMethodFile(fileStream, fileName, includeCorrosionVars);
            }
            //When from stream, we add the filename to the Method class 
            methodFile.Method.MethodFilename = fileName;

            return methodFile;
        }

        /// <summary>
        /// Sets up the field names, labels, units and limits of the parameters.
        /// </summary>
        protected virtual void RefreshMethod()
        {
            // All names are cleared first, so only the slots named below (E 5, 6, 7, 10 and t 5,
            // 6, 7) are backed by Method members.
            for (int i = 0; i <= 10; i++)
            {
                EField[i] = string.Empty;
                tField[i] = string.Empty;
            }
            EField[5] = @"E Begin";
            EField[6] = @"E End";
            EField[7] = @"E Step";
            EField[10] = @"E Start";
            tField[5] = @"t On 1";
            tField[6] = @"t On 2";
            tField[7] = @"t Off";

            ELabel[5] = HandleAsCorrosionMethod ? "Start" : "Begin";
            ELabel[6] = HandleAsCorrosionMethod ? "End" : "End";
            ELabel[7] = "Step";
            tLabel[5] = HandleAsCorrosionMethod ? "t1" : "t On 1";
            tLabel[6] = HandleAsCorrosionMethod ? "t2" : "t On 2";
            tLabel[7] = "t Off";

            // Defaults for every slot; only t slot 0 is in seconds instead of milliseconds.
            for (int i = 0; i <= 10; i++)
            {
                EUnit[i] = @"V";
                tUnit[i] = "ms";
                EMin[i] = -4f;
                EMax[i] = 4f;
                tMin[i] = 0f;
                tMax[i] = 1600f;
            }
            tUnit[0] = "s";

            // Applied after the defaults, so the corrosion limits of t slot 8 (0.001 to 1000)
            // replace 0 to 1600.
            if (HandleAsCorrosionMethod)
            {
                SetCorrosionFields();
            }
        }

        private void SetCorrosionFields()
        {
            tField[1] = "tQuiet";
            tLabel[1] = string.Empty;
            EField[3] = @"E Amp";
            ELabel[3] = string.Empty;
            tField[3] = "Delta";
            tLabel[3] = string.Empty;
            EField[8] = "tLimit";
            ELabel[8] = string.Empty;
            EField[9] = "Pulsewidth";
            ELabel[9] = string.Empty;
            tMin[8] = 1E-03f;
            tMax[8] = 1000f;
            tField[9] = "tSettle";
        }

        /// <summary>
        /// Gets the value of a public field or property of the Method
        /// </summary>
        public float GetMethodData(string name)
        {
            // Looks up the name on the Method's runtime type, trying a field first and then a
            // property, and converts the value to float. An unknown name throws.
            object o = Method;
            Type t = o.GetType();
            FieldInfo curField = t.GetRuntimeField(name);
            if (curField != null)
                return Convert.ToSingle(curField.GetValue(o));
            PropertyInfo curProp = t.GetRuntimeProperty(name);
            if (curProp != null)
                return Convert.ToSingle(curProp.GetValue(o, null));
            throw new Exception("field name not found in type meth: " + name);
        }

        /// <summary>
        /// Sets a level or duration of a Multistep method.
        /// </summary>
        public void SetMethodData(string name, float data, int index)
        {
            // Only the name's prefix is checked; the level index comes from the argument, and a
            // Method that is not a Multistep fails the cast.
            if (name.StartsWith("Multistep.Levels["))
            {
                ((Multistep)Method).Levels[index].Level = data;
            }
            else if (name.StartsWith("Multistep.Dur["))
            {
                ((Multistep)Method).Levels[index].Duration = data;
            }
            else
            {
                throw new Exception("field name not found in type meth: " + name);
            }
        }

        /// <summary>
        /// Sets the value of a public field or property of the Method.
        /// </summary>
        public void SetMethodData(string name, float data)
        {
            object o = Method;
            Type t = o.GetType();
            FieldInfo curField = t.GetRuntimeField(name);
            if (curField != null)
            {
                // The target type follows the member's current value: float stays float, Techniques.PulsedAmpDetection.enumMode
                // is built from the integer part, and anything else is cast to int, dropping the
                // fraction (2.9 becomes 2).
                if (curField.GetValue(o) is float)
                    curField.SetValue(o, (float)data);
                else if (curField.GetValue(Method) is Techniques.PulsedAmpDetection.enumMode)
                    curField.SetValue(o, (Techniques.PulsedAmpDetection.enumMode)(int)data);
                else
                    curField.SetValue(o, (int)data);
            }
            else
            {
                // A property follows the same conversion rules as a field; a name that is neither
                // throws.
                PropertyInfo curProp = t.GetRuntimeProperty(name);
                if (curProp != null)
                {
                    if (curProp.GetValue(o, null) is float)
                        curProp.SetValue(o, (float)data, null);
                    else if (curProp.GetValue(Method, null) is Techniques.PulsedAmpDetection.enumMode)
                        curProp.SetValue(o, (Techniques.PulsedAmpDetection.enumMode)(int)data, null);
                    else
                        curProp.SetValue(o, (int)data, null);
                }
                else
                {
                    throw new Exception("field name not found in type meth: " + name);
                }
            }
        }

        [DefaultValue(null)]
        public abstract Method Method
        {
            get;
            set;
        }

        /// <summary>
        /// A named slot reads the Method live, and an unnamed one returns the stored value.
        /// EField[i] must be non-null, which RefreshMethod ensures, and i must be 0 to 10.
        /// </summary>
        public float get_EValue(int i)
        {
            if (EField[i].Equals(string.Empty))
                return eValues[i];
            else
                return GetMethodData(EField[i]);
        }

        public void set_EValue(int i, float Value)
        {
            // Named slots write through to the Method; every slot is also stored in eValues.
            if (!EField[i].Equals(string.Empty))
                SetMethodData(EField[i], Value);
            eValues[i] = Value;
        }

        public float get_tValue(int i)
        {
            if (tField[i].Equals(string.Empty))
                return tValues[i];
            else
                return GetMethodData(tField[i]);
        }

        public void set_tValue(int i, float Value)
        {
            if (!tField[i].Equals(string.Empty))
                SetMethodData(tField[i], Value);
            tValues[i] = Value;
        }

        public string LabelY;
        public string LabelX;

        [Obsolete]
        public abstract void Save(string filename);

        /// <summary>
        /// Line order: one notes line, a blank line, the technique, 11 E values and then 10 t
        /// values (t slot 10 is not written), followed by the settings below. ReadMethodFile reads
        /// the same order after the header.
        /// </summary>
        internal void WriteMethodFile(StreamWriter file)
        {
            float tmpY;
            file.WriteLine(Method.Notes.Replace(Environment.NewLine, string.Empty));
            file.WriteLine(string.Empty);
            file.WriteLine(Method.Technique);
            for (int i = 0; i <= 10; i++)
            {
                tmpY = get_EValue(i);
                file.WriteLine(tmpY.ToString(NumberFormat));
            }

            for (int i = 0; i <= 9; i++)
            {
                tmpY = get_tValue(i);
                file.WriteLine(tmpY.ToString(NumberFormat));
            }
            // A bipot line holds the negated CR byte, so a reader can tell it apart by its
            // negative sign; "Aux input" and "General" are text lines.
            if ((Method.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                file.WriteLine((-Method.BiPotCR.CRbyte).ToString());
            else if ((Method.ExtraValueMsk & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput)
                file.WriteLine("Aux input");
            else
                file.WriteLine("General");
            file.WriteLine(Method.PowerFreq.ToString());

            // Range factors are divided by 1E6; ReadMethodFile multiplies by 1E6 again before
            // calling FromMicroamps.
            tmpY = (float)Method.Ranging.MaximumCurrentRange.Factor / 1000000.0F;
            file.WriteLine(tmpY.ToString(NumberFormat));
            tmpY = (float)Method.Ranging.MinimumCurrentRange.Factor / 1000000.0F;
            file.WriteLine(tmpY.ToString(NumberFormat));
            file.WriteLine(Method.MinPeakHeight.ToString(NumberFormat));
            file.WriteLine(Method.MinPeakWidth.ToString(NumberFormat));
            file.WriteLine(Method.PeakWindow.ToString(NumberFormat));
            file.WriteLine(Method.SmoothLevel.ToString());
            int tmp;
            // Writes 0 when the cell goes off. Otherwise it writes StandbyTime truncated when
            // above 1 (30.7 gives 30), or 1 (0.5 gives 1).
            if (!Method.CellOnAfterMeasurement)
                tmp = 0;
            else if (Method.StandbyTime > 1)
                tmp = (int)Method.StandbyTime;
            else
                tmp = 1;

            file.WriteLine(tmp.ToString());

            if (Method.UseStirrer)
                tmp = 1;
            else
                tmp = 0;
            file.WriteLine(tmp.ToString());
            // Fixed filler lines that ReadMethodFile reads and ignores.
            file.WriteLine("0");
            file.WriteLine(Method.PeakOverlap.ToString(NumberFormat));
            file.WriteLine("0");
            file.WriteLine("0");
            file.WriteLine("2");
            file.WriteLine(LabelY);
            file.WriteLine(LabelX);
            file.WriteLine(Method.GetType().Name);
            file.WriteLine(Method.ViewLeft.ToString(NumberFormat));
            file.WriteLine(Method.ViewRight.ToString(NumberFormat));
            file.WriteLine(Method.ViewBottom.ToString(NumberFormat));
            file.WriteLine(Method.ViewTop.ToString(NumberFormat));
            file.WriteLine("0");
            if (Method.ConcentrationUnit != null)
                file.WriteLine(Method.ConcentrationUnit.Symbol);
            else
                file.WriteLine(string.Empty);
        }

        /// <summary>
        /// The reader must sit at the first E value, and the slot names must be set before, because
        /// set_EValue writes named slots to the Method.
        /// </summary>
        internal void ReadMethodFile(StreamReader file)
        {
            for (int i = 0; i <= 10; i++)
            {
                set_EValue(i, ToSingle(file.ReadLine()));
            }
            for (int i = 0; i <= 9; i++)
            {
                set_tValue(i, ToSingle(file.ReadLine()));
            }
            string extraLine = file.ReadLine();
            int tmp;
            // The extra-value line is an integer, "Aux input" (becomes 2), or any other text
            // (becomes 0). "-5" selects bipot with CR byte 5.
            if (!int.TryParse(extraLine, out tmp))
                tmp = extraLine == "Aux input" ? 2 : 0;
            if (tmp < 0)
            {
                Method.ExtraValueMsk = ExtraValueMask.BipotWE;
                Method.BiPotCR = CurrentRange.FromCRByte((sbyte)Math.Abs(tmp));
            }
            else if (tmp == 2)
            {
                Method.ExtraValueMsk = ExtraValueMask.AuxInput;
            }
            else
            {
                Method.ExtraValueMsk = ExtraValueMask.None;
            }

            string tmpLabel = file.ReadLine(); // Skip PowerFreq cuz its auto detected.
            // One line sets both the current range and the maximum range.
            Method.Ranging.CurrentRange = CurrentRange.FromMicroamps(ToDouble(file.ReadLine()) * 1E+06);
            Method.Ranging.MaximumCurrentRange = Method.Ranging.CurrentRange;
            Method.Ranging.MinimumCurrentRange = CurrentRange.FromMicroamps(ToDouble(file.ReadLine()) * 1E+06);
            Method.MinPeakHeight = ToSingle(file.ReadLine());
            Method.MinPeakWidth = ToSingle(file.ReadLine());
            Method.PeakWindow = ToSingle(file.ReadLine());
            Method.SmoothLevel = ToInt(file.ReadLine());
            // int.Parse throws on non-numeric text. 0 means the cell goes off; 1 means on with
            // StandbyTime 0; 30 means on with StandbyTime 30.
            int tmp2 = int.Parse(file.ReadLine());
            Method.CellOnAfterMeasurement = tmp2 > 0;
            Method.StandbyTime = tmp2 > 1 ? tmp2 : 0;

            // Only the exact text "1" turns the stirrer on.
            Method.UseStirrer = file.ReadLine().Equals("1");
            tmpLabel = file.ReadLine(); // Should always be 0.
            // A file may end here, and then all later settings keep their current values.
            if (tmpLabel != null)
            {
                tmpLabel = file.ReadLine();
                // An empty overlap line gives 0, and any value above 2 is also reset to 0.
                if (tmpLabel.Length > 0)
                    Method.PeakOverlap = ToSingle(tmpLabel);
                else
                    Method.PeakOverlap = 0;
                if (Method.PeakOverlap > 2)
                    Method.PeakOverlap = 0;

                tmpLabel = file.ReadLine(); // Should always be 0.
                tmpLabel = file.ReadLine(); // Should always be 0.
                tmpLabel = file.ReadLine(); // Should always be 2.
                LabelY = file.ReadLine();
                LabelX = file.ReadLine();
                tmpLabel = file.ReadLine(); // Method type name.
                Method.ViewLeft = ToSingle(file.ReadLine());
                Method.ViewRight = ToSingle(file.ReadLine());
                Method.ViewBottom = ToSingle(file.ReadLine());
                Method.ViewTop = ToSingle(file.ReadLine());
                tmpLabel = file.ReadLine(); // Should always be 0.
                // The unit is always replaced, even by an empty symbol, which is what
                // WriteMethodFile writes for a null unit.
                Method.ConcentrationUnit = new FixedUnit(file.ReadLine(), "Conc", "Conc");
            }
        }

        public int Technique
        {
            get
            {
                return Method.Technique;
            }
        }

        /// <summary>
        /// Only the 11 E and t slot values are compared, including t slot 10, which the file format
        /// does not store. Any object that is not a MethodFile gives false.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null)
                return false;
            MethodFile mf;
            try
            {
                mf = (MethodFile)o;
            }
            catch
            {
                return false;
            }
            for (int i = 0; i <= 10; i++)
            {
                if (mf.get_EValue(i) != get_EValue(i))
                    return false;
                if (mf.get_tValue(i) != get_tValue(i))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal int GetMuxChannelMask()
        {
            // Bit i is set when channel i is used: [true, false, true] gives 1 + 4 = 5.
            int mask = 0;
            for (int i = 0; i < Method.UseMuxChannel.Length; i++)
            {
                if (Method.UseMuxChannel[i])
                    mask += (1 << i);
            }
            return mask;
        }

        internal void SetMuxChannelMask(int mask)
        {
            for (int i = 0; i < Method.UseMuxChannel.Length; i++)
            {
                // The reverse of GetMuxChannelMask: mask 5 turns channels 0 and 2 on and all other
                // channels in the array off.
                Method.UseMuxChannel[i] = (mask & (1 << i)) == (1 << i);
            }

        }

        /// <summary>
        /// FromStream compares these against the lowercased file name.
        /// </summary>
        public static string ScanMethodExtension
        {
            get { return ".pssm"; }
        }
        public static string TimeMethodExtension
        {
            get { return ".psmt"; }
        }

        public static Method LoadAnyMethodFile(StreamReader file, string fileName, bool isCorrosion)
        {
            string extension = Path.GetExtension(fileName).ToLower();
            Method test;
            // Any other extension is handed to MethodFile2.FromStream, and the corrosion flag is
            // not passed on.
            if (extension == ScanMethodExtension || extension == TimeMethodExtension)
            {
                MethodFile m = FromStream(file, fileName, isCorrosion);
                test = m.Method;
            }
            else
            {
                test = MethodFile2.FromStream(file);
            }
            return test;
        }
    }
}
