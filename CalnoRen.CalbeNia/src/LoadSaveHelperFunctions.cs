/*
 * Static helpers that move methods, measurements, EIS data and sessions between files and a
 * SessionManager, plus path helpers for display and for storing paths relative to CurrentPath.
 * LoadDataAnyFormat is the main loading path: it dispatches on the file extension and finds a
 * companion method file through LoadMethodSmart and GetExpectedMethodFile. It then asks
 * CheckIsOverlayPossible whether the data may join the session and reports refusals through the
 * shared AddDataError field. Savers open the target file with a StreamWriter and pass its
 * underlying stream to a format-specific writer. CurrentPath, the previous dialog folders and one
 * BackgroundWorker are static state shared by every caller, and recovery saves run on that worker
 * one at a time.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using System.Reflection;
using CalnoRen;
using System.Text;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.CalbeNia
{
    public static class LoadSaveHelperFunctions
    {
        /// <summary>
        /// Folder last used for loading; it starts empty and nothing in this class sets it.
        /// </summary>
        public static string PrevLoadDialogPath = string.Empty;
        /// <summary>
        /// Set by SaveSessionFile to the folder of the session just saved; an exception during that
        /// save leaves the old value.
        /// </summary>
        public static string PrevSaveDialogPath = string.Empty;

        /// <summary>
        /// Outcome of the last LoadDataAnyFormat call that reached an overlay check: empty on
        /// success, a StringResource message when data was refused. Earlier returns, such as an
        /// empty extension or a missing method, leave the previous value in place, so the value may
        /// belong to an earlier call.
        /// </summary>
        public static string AddDataError;
        /// <summary>
        /// File dialog filter made of label|pattern pairs: one entry covers all three method
        /// extensions, then one entry each for the older scan and time formats.
        /// </summary>
        public const string LoadMethodDialogFilter = "All method files (*.psmethod;*.pms;*.pmt)|*.psmethod;*.pms;*.pmt|Scan method file (OLD) (*.pms)|*.pms|Time method file (OLD) (*.pmt)|*.pmt";
        /// <summary>
        /// Base folder for MakeRelative and MakeAbsolute. When it is null or empty, both return
        /// their input unchanged, except that MakeAbsolute returns CurrentPath itself for empty
        /// input.
        /// </summary>
        public static string CurrentPath;
        /// <summary>
        /// Folder of the executing assembly, taken from its CodeBase URI: the path part is
        /// unescaped, so %20 becomes a space, and then the file name is dropped.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Turns absolutepath into a path relative to CurrentPath by comparing directory URIs. Both
        /// get a trailing slash so MakeRelativeUri treats them as folders. Example: CurrentPath
        /// C:\Data and C:\Data\Sub\a.txt give Sub\a.txt, and a file directly in C:\Data gives just
        /// a.txt, because the relative URI is then empty.
        /// </summary>
        public static string MakeRelative(string absolutepath)
        {
            
            if (string.IsNullOrEmpty(CurrentPath) || string.IsNullOrEmpty(absolutepath))
            {
                return absolutepath;
            }


            try
            {
                Uri absolute = new Uri(new FileInfo(absolutepath).Directory?.ToString() + '/');
                Uri relative = new Uri(CurrentPath + '/').MakeRelativeUri(absolute);
                // URI escapes such as %20 are decoded, URI separators are turned back into
                // backslashes and the file name is added again, because only the directories were
                // compared.
                return Uri.UnescapeDataString(relative.OriginalString).Replace('/', '\\') + new FileInfo(absolutepath).Name;
            }
            catch (UriFormatException)
            {
                return absolutepath;
            }
        }

        /// <summary>
        /// Keeps the file name, then prepends parent folders while the growing string stays shorter
        /// than charLeft. Example with maxLength 30 and C:\Users\Me\Docs\file.txt: charLeft is 22,
        /// so Docs (13 chars) and Me (16) fit, Users (22) does not, and the result is
        /// C:\...\Me\Docs\file.txt.
        /// </summary>
        public static string ShortenPathForDisplay(string fullPath, int maxLength = 60)
        {

            // Only backslashes split the path here, so a path written with forward slashes stays a
            // single segment.
            string[] pathArray = fullPath.Split('\\');

            // Values below 20 throw before any work; 20 itself is accepted.
            if (maxLength < 20)
            {
                throw new Exception("Max length of shortened path has to be greater than 20");
            }
            string fileName = Path.GetFileName(fullPath);

            if (fileName == null)
            {
                return string.Empty;
            }

            string shortenedPath = fileName;

            // A file name longer than maxLength keeps only its last maxLength characters, behind a
            // ... prefix.
            if (shortenedPath.Length > maxLength)
            {
                shortenedPath = "..." + shortenedPath.Substring(shortenedPath.Length - maxLength, maxLength);
            }

            // Computed once from the file name alone. Each candidate below is compared with the
            // whole string built so far, not with the length of the folders added.
            int charLeft = maxLength - shortenedPath.Length;

            // Walks from the file's parent toward the root. The first folder that does not fit
            // stops the walk, and the first segment, usually the drive, is put in front of \...\
            // so the root stays visible.
            int n = pathArray.Length - 1;
            while (n > 0)
            {
                n--;
                if ((pathArray[n] + @"\" + shortenedPath).Length < charLeft)
                {
                    shortenedPath = pathArray[n] + @"\" + shortenedPath;
                }
                else
                {
                    shortenedPath = pathArray[0] + @"\...\" + shortenedPath;
                    break;
                }
            }

            return shortenedPath;
        }


        /// <summary>
        /// Uses DataFile.DefaultEncoding so text saved here matches the encoding of the data files.
        /// </summary>
        public static void SaveStringToFile(string contents, string filepath)
        {
            SaveStringToFile(contents, filepath, DataFile.DefaultEncoding);
        }

        public static void SaveStringToFile(string contents, string filepath, Encoding encoding)
        {
            // append is false, so an existing file is overwritten rather than extended.
            using (StreamWriter writer = new StreamWriter(filepath, false, encoding))
            {
                writer.Write(contents);
            }
        }

        /// <summary>
        /// Reports the entry assembly, the program that was started, not this library. The result
        /// ends with a space after the closing parenthesis. GetEntryAssembly is null when no
        /// managed entry point started the process, and the fixed text is returned then.
        /// </summary>
        public static string GetExecutingAssemblyNameAndVersion()
        {
            if (Assembly.GetEntryAssembly() == null)
            {
                return "Unkown";
            }

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            string version = versionInfo.ProductVersion;            

            return string.Format("{0} (v{1}) ", versionInfo.ProductName, version);
        }



        /// <summary>
        /// Resolves a path stored relative to CurrentPath. Example: CurrentPath C:\Data and
        /// Sub/a.txt: the slash becomes a backslash, C:\Data\ is rebuilt from the segments, and
        /// FileInfo.FullName gives C:\Data\Sub\a.txt, with any .. segments resolved.
        /// </summary>
        public static string MakeAbsolute(string inputpath)
        {
            if (string.IsNullOrEmpty(inputpath))
            {
                return CurrentPath;
            }

            if (string.IsNullOrEmpty(CurrentPath))
            {
                return inputpath;
            }

            //check for drive letter
            if (inputpath.Length > 1 && inputpath[1] == ':')
            {
                return inputpath;
            }

            string absoute = string.Empty;
            string[] seperatedPath = CurrentPath.Split('\\');
            // Splitting on '?' means each '?' in the input drops one trailing segment of
            // CurrentPath from the base rebuilt below, and only the text after the last '?' is
            // appended. Input without '?' yields one piece, and all of CurrentPath is kept.
            string[] dataPathSplit = inputpath.Replace(@"/", @"\").Split('?');

            for (int i = 0; i < seperatedPath.Length - dataPathSplit.Length + 1; i++)
            {
                absoute += seperatedPath[i] + "\\";
            }

            if (dataPathSplit.Length > 0)
            {
                FileInfo fileinfo;
                // FileInfo throws on malformed paths, such as invalid characters or an overlong
                // path. The original input is then returned instead of a half-built path.
                try
                {
                    fileinfo = new FileInfo(absoute + dataPathSplit[dataPathSplit.Length - 1]);

                }
                catch (Exception)
                {
                    return inputpath;
                }
                return fileinfo.FullName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the next available file name based on input filepath for next replicate
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="extension"></param>
        /// <returns>Next Available file name</returns>
        public static string GetNextAvailableDataFilename(string filepath, string extension)
        {
            // Every known data extension is removed wherever it occurs in the string, so the
            // replicate name grows from the bare base name.
            filepath = filepath.Replace(CalnoRen.DataFiles.CompressedMeasurementFile2.COMPRESSEDMEASUREMENTFILE2_EXTENSION, string.Empty);

            filepath = filepath.Replace(CalnoRen.DataFiles.CurveFile.CURVEFILE_DISPLAY_EXTENSION, string.Empty);

            filepath = filepath.Replace(CalnoRen.DataFiles.MuxMeasurementFile.MULTIPLEXERMEASUREMENTFILE_EXTENSION, string.Empty);

            filepath = filepath.Replace(CalnoRen.DataFiles.EISDataFile.EIS_DISPLAY_EXTENSION, string.Empty);

            filepath = filepath.Replace(CalnoRen.DataFiles.CompressedEISDataFile.COMPRESSEDEISDATAFILE2_EXTENSION, string.Empty);

            filepath = filepath.Replace(CalnoRen.DataFiles.EISChartFile.EIS_CHART_EXTENSION, string.Empty);

            // The first candidate has no number: base_rep plus extension.
            string reppath = filepath + "_rep" + extension;

            if (!File.Exists(reppath))
            {
                return reppath;
            }
            // Numbering starts at 1 only when the unnumbered name exists, giving base_rep1,
            // base_rep2 and so on. The loop has no upper bound and ends at the first name
            // File.Exists reports missing.
            int n = 1;

            // do not allow _Rep suffix conflict; increment until filepath is unique.
            for (; true; n++)
            {
                reppath = filepath + "_rep" + n.ToString();
                reppath += extension;

                if (!File.Exists(reppath))
                {
                    return reppath;
                }
            }
        }

        /// <summary>
        /// The lookup uses the assembly that called this method, not this library, so callers pass
        /// names from their own manifest. A name that is not found gives null.
        /// </summary>
        public static Stream GetResource(string filename)
        {
            Assembly mi = Assembly.GetCallingAssembly();
            Stream sem = mi.GetManifestResourceStream(filename);
            return sem;
        }

        public static string GetRelativeFilePath(string fullpath)
        {
            string relativepath = string.Empty;
            try
            {
                Uri baseUri = new Uri("C:\\PlaceholderBase\\");
                string relpath = new Uri("C:\\PlaceholderBase\\PlaceholderFolder\\").MakeRelativeUri(baseUri).ToString();
                Console.WriteLine(relpath);
            }
            catch (Exception) { }
            return relativepath;
        }

        /// <summary>
        /// Drops every character the platform forbids in file names; input made only of such
        /// characters becomes an empty string.
        /// </summary>
        public static string GetValidFilename(string filename)
        {
            return new string(filename.Where(x => !Path.GetInvalidFileNameChars().Contains(x)).ToArray());
        }

        /// <summary>
        /// The writer only owns and closes the file, and MethodFile2.Save writes through its
        /// BaseStream. The version text comes from the entry assembly here, while the overload
        /// below takes it from the caller.
        /// </summary>
        public static void SaveMethod(Method method, string filepath)
        {
            using (StreamWriter writer = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                MethodFile2.Save(method, writer.BaseStream, filepath, true, GetExecutingAssemblyNameAndVersion());
            }
        }

        public static void SaveMethod(Method method, string filepath, string versionSDK)
        {
            using (StreamWriter writer = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                MethodFile2.Save(method, writer.BaseStream, filepath, true, versionSDK);
            }
        }

        /// <summary>
        /// The newer MethodFile2 reader handles its own extension; any other extension goes to the
        /// older MethodFile reader, which also takes the path and the corrosion flag.
        /// </summary>
        public static Method LoadMethod(string filepath, bool isCorrosion = false)
        {
            Method method;
            using (StreamReader reader = new StreamReader(filepath))
            {
                if (filepath.EndsWith(MethodFile2.Extension))
                    method = MethodFile2.FromStream(reader);
                else
                    method = MethodFile.FromStream(reader, filepath, isCorrosion).Method;

                // Stored as a full path even when filepath was relative.
                method.MethodFilename = Path.GetFullPath(filepath);
                return method;
            }
        }

        /// <summary>
        /// Without add, or with an empty session, the result is true. Otherwise an impedance method
        /// needs EIS data already in the session, and any other method is refused while EIS data is
        /// present unless the editor method is MixedMode. Example: the session holds EIS data, the
        /// editor method is not MixedMode, and a non-impedance method is being added, so the result
        /// is false.
        /// </summary>
        public static bool CheckIsOverlayPossible(SessionManager sm, Method method, bool add = false)
        {
            bool overlay = true;
            if (add)
            {
                if (sm.Count > 0)
                {
                    if (method is ImpedimetricMethod)
                    {
                        if (sm.EISDataCollection.Count <= 0)
                        {
                            overlay = false;
                        }
                    }
                    else
                    {
                        if (!(sm.MethodForEditor is MixedMode) && sm.EISDataCollection.Count > 0)
                        {
                            overlay = false;
                        }
                    }
                }
            }

            return overlay;
        }

        

        /// <summary>
        /// Dispatches on the lower-cased extension. When add is false the session is cleared first,
        /// so a load that later returns early or throws leaves the session empty. An empty
        /// extension returns before anything is cleared.
        /// </summary>
        public static void LoadDataAnyFormat(SessionManager sm, string filepath, bool add = false, bool isCorrosion = false)
        {
            string extension = Path.GetExtension(filepath).ToLower();
            
            if (string.IsNullOrEmpty(extension)){ return; }

            if (!add) { sm.ClearMeasurements(); }

            if (extension == CalnoRen.DataFiles.EISDataFile.EIS_DISPLAY_EXTENSION)
            {
                Measurement eis = new Measurement()
                {                    
                };
                eis.AddEISdata(LoadEISData(filepath), false);                
                // EIS data files carry no method of their own; the method is read from the method
                // file of the same name beside it, or is the default impedance method without one.
                eis.Method = LoadMethodSmart(filepath, out _, false);
                // Without a method nothing is added, and AddDataError keeps its earlier value; the
                // branches below behave the same way.
                if (eis.Method == null)
                {                    
                    return;
                }                

                if (!CheckIsOverlayPossible(sm, eis.Method, add))
                {
                    AddDataError = StringResource.STR_Add_Error;
                    return;
                }
                AddDataError = string.Empty;                
                // The measurement is added first, and then the editor switches to its method, so
                // the editor shows the method of the file just loaded.
                sm.AddMeasurement(eis, false, false);
                sm.MethodForEditor = eis.Method;
            }
            else if (extension == CalnoRen.DataFiles.MuxMeasurementFile.MULTIPLEXERMEASUREMENTFILE_EXTENSION)
            {
                Measurement mfm = LoadMuxMeasurementFile(filepath, isCorrosion);
                if (mfm.Method == null)
                {                    
                    return;
                }

                if (!CheckIsOverlayPossible(sm, mfm.Method, add))
                {
                    AddDataError = StringResource.STR_Add_Error;
                    return;
                }
                AddDataError = string.Empty;
                sm.AddMeasurement(mfm, false, false);
                sm.MethodForEditor = mfm.Method;
            }
            else if (extension == CalnoRen.DataFiles.AnalysisMeasurementFile.ANALYSISFILE_EXTENSION)
            {
                Measurement am = LoadAnalysisFile(filepath);
                if (am.Method == null)
                {                    
                    return;
                }

                if (!CheckIsOverlayPossible(sm, am.Method, add))
                {
                    AddDataError = StringResource.STR_Add_Error;
                    return;
                }
                AddDataError = string.Empty;
                sm.AddMeasurement(am, false, false);
                sm.MethodForEditor = am.Method;
            }
            else if (extension == CurveFile.CURVEFILE_DISPLAY_EXTENSION || extension == CalnoRen.DataFiles.CompressedMeasurementFile2.COMPRESSEDMEASUREMENTFILE2_EXTENSION)
            {
                // Both the plain and the compressed curve formats are read by CurveFile, and the
                // single curve is then wrapped in a new Measurement for the session.
                CurveFile cf = LoadCurve(filepath, isCorrosion);
                if (cf.Method == null) { return; }

                if (!CheckIsOverlayPossible(sm, cf.Method, add))
                {
                    AddDataError = StringResource.STR_Add_Error;
                    return;
                }
                AddDataError = string.Empty;
                Measurement m = new Measurement(cf.Method);
                m.AddCurve(cf.Curve);
                sm.AddMeasurement(m, false, false);
                sm.MethodForEditor = cf.Method;
            }
            else if (extension == CalnoRen.DataFiles.SessionFile.SESSIONFILE_EXTENSION)
            {
                // Each measurement is checked against the session as it grows. Accepted
                // measurements stay added even when a later one is refused, and each acceptance
                // sets the editor method to the loaded session's editor method.
                bool overlay = true;
                SessionManager smf = LoadSessionFile(filepath);

                foreach (Measurement m in smf)
                {
                    if (!CheckIsOverlayPossible(sm, m.Method, add))
                    {
                        overlay = false;
                    }
                    else
                    {
                        sm.AddMeasurement(m, false, false);
                        sm.MethodForEditor = smf.MethodForEditor;
                    }
                }

                // Any refusal reports the general add error, but the measurements already accepted
                // remain in sm.
                if (!overlay)
                {
                    AddDataError = StringResource.STR_Add_Error;
                    return;
                }

                // After merging, a MixedMode editor method together with EIS data produces a
                // separate error text, and the added data stays in sm.
                if (sm.MethodForEditor is MixedMode && sm.EISDataCollection.Count > 0 & overlay)
                {
                    AddDataError = StringResource.STR_Add_MixedError;
                    return;
                }

                AddDataError = string.Empty;
            }
            else
            {
                // Reached for unknown extensions, after the session may already have been cleared
                // above.
                throw new FormatException(" Not recognised data file format");
            }
        }

        /// <summary>
        /// LoadMethodSmart finds or defaults a method for both curve extensions, so CurveFile
        /// receives the method together with the open reader and the path.
        /// </summary>
        public static CalnoRen.DataFiles.CurveFile LoadCurve(string filepath, bool isCorrorsion = false)
        {
            
            MethodFileType method_type;
            Method method = LoadMethodSmart(filepath, out method_type, isCorrorsion);

            using (StreamReader reader = new StreamReader(filepath))
            {
                return new CurveFile(reader, method, filepath);
            }
        }

        /// <summary>
        /// Reads a multiplexer file with its companion or default method, then marks it as saved to
        /// filepath and titles it after the file name.
        /// </summary>
        public static CalnoRen.Measurement LoadMuxMeasurementFile(string filepath, bool isCorrorsion = false)
        {
            Method method = LoadMethodSmart(filepath, out _, isCorrorsion);
            using (StreamReader reader = new StreamReader(filepath))
            {
                Measurement m = new MuxMeasurementFile(method, reader).Measurement;
                UpdatePSetaSavedToFile(filepath, m);

                return m;
            }
        }

        /// <summary>
        /// After loading, the editor method's file name is set to the session file's own name
        /// without its folder, matching what SaveSessionFile stores.
        /// </summary>
        public static CalnoRen.Data.SessionManager LoadSessionFile(string filepath)
        {
            SessionManager sm = new SessionManager();
            using (StreamReader reader = new StreamReader(filepath))
            {
                sm.Load(reader.BaseStream, filepath);
            }
            sm.MethodForEditor.MethodFilename = new FileInfo(filepath).Name;
            return sm;
        }

        /// <summary>
        /// Follows the same pattern as the multiplexer loader, but AnalysisMeasurementFile reads
        /// from the raw stream and the corrosion flag is not passed on.
        /// </summary>
        public static CalnoRen.Measurement LoadAnalysisFile(string filepath)
        {
            Method method = LoadMethodSmart(filepath, out _);
            using (StreamReader reader = new StreamReader(filepath))
            {
                Measurement m = new AnalysisMeasurementFile(method, reader.BaseStream).Measurement;
                UpdatePSetaSavedToFile(filepath, m);
                return m;
            }
        }

        /// <summary>
        /// Returns the method from a same-named method file beside filepath. When there is none, it
        /// returns a default chosen by data type: impedance for EIS files, amperometric detection
        /// for multiplexer, analysis and curve files, and linear sweep for compressed measurement
        /// files. methodType stays Unknown both for the newer format and when nothing is found.
        /// </summary>
        static Method LoadMethodSmart(string filepath, out MethodFileType methodType, bool isCorrorsion = false)
        {
            string fn = GetExpectedMethodFile(filepath, out methodType);
            if (string.IsNullOrEmpty(fn))
            {
                methodType = MethodFileType.Unknown;
                string extension = Path.GetExtension(filepath).ToLower();
                if (extension == CalnoRen.DataFiles.EISDataFile.EIS_DISPLAY_EXTENSION)
                {
                    return new ImpedimetricMethod();
                }
                else if (extension == CalnoRen.DataFiles.MuxMeasurementFile.MULTIPLEXERMEASUREMENTFILE_EXTENSION)
                {
                    return new AmperometricDetection();
                }
                else if (extension == CalnoRen.DataFiles.AnalysisMeasurementFile.ANALYSISFILE_EXTENSION)
                {
                    return new AmperometricDetection();
                }
                else if (extension == CalnoRen.DataFiles.CurveFile.CURVEFILE_DISPLAY_EXTENSION)
                {
                    return new AmperometricDetection();
                }
                else if (extension == CalnoRen.DataFiles.CompressedMeasurementFile2.COMPRESSEDMEASUREMENTFILE2_EXTENSION)
                {
                    return new LinearSweep();
                }
            }
            return LoadMethod(fn, isCorrorsion);
        }

        /// <summary>
        /// Probes in a fixed order: the newer MethodFile2 extension, then the older scan and time
        /// extensions, and the first file that exists wins. EIS extensions are removed first; for
        /// other data files Path.ChangeExtension replaces the final extension. Example: C:\d\run
        /// plus an EIS extension becomes C:\d\run, and the method extension is then appended.
        /// </summary>
        static string GetExpectedMethodFile(string filepath, out MethodFileType methodtype)
        {
            filepath = filepath.Replace(CalnoRen.DataFiles.EISDataFile.EIS_DISPLAY_EXTENSION, string.Empty);
            filepath = filepath.Replace(CalnoRen.DataFiles.CompressedEISDataFile.COMPRESSEDEISDATAFILE2_EXTENSION, string.Empty);

            methodtype = MethodFileType.Unknown;
            string fn = Path.ChangeExtension(filepath, MethodFile2.Extension);
            if (File.Exists(fn))
            {
                return fn;
            }
            fn = Path.ChangeExtension(filepath, MethodFile.ScanMethodExtension);
            if (File.Exists(fn))
            {
                methodtype = MethodFileType.MethodFileOldPms;
                return fn;
            }
            fn = Path.ChangeExtension(filepath, MethodFile.TimeMethodExtension);
            if (File.Exists(fn))
            {
                methodtype = MethodFileType.MethodFileOldPmt;
                return fn;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the EIS data, then records that it came from filepath and is saved there.
        /// </summary>
        public static CalnoRen.Plottables.EISData LoadEISData(string filepath)
        {
            using (StreamReader reader = new StreamReader(filepath))
            {
                CalnoRen.Plottables.EISData eis = EISDataFile.FromStream(reader.BaseStream);
                eis.SavedToFile = true;
                eis.SavedToFilePath = filepath;
                return eis;
            }
        }

        /// <summary>
        /// With append true an existing file is extended at its end instead of being overwritten;
        /// CSVDataFile writes through the writer's underlying stream.
        /// </summary>
        public static void SaveCurvesCSV(string filepath, Dictionary<CalnoRen.Plottables.Curve, Measurement> curves, bool append = false)
        {
            using (StreamWriter writer = new StreamWriter(filepath, append, Encoding.Unicode))
            {
                CSVDataFile.SaveCurves(writer.BaseStream, curves);
            }
        }

        /// <summary>
        /// columnsForEIS selects which EIS columns CSVDataFile writes; append works as in
        /// SaveCurvesCSV.
        /// </summary>
        public static void SaveEISDataCSV(string filepath, Dictionary<Measurement, List<CalnoRen.Plottables.EISData>> eisdata, CalnoRen.DataFiles.CSVDataFile.EnumEISDataColumns columnsForEIS, bool append = false)
        {
            using (StreamWriter writer = new StreamWriter(filepath, append, Encoding.Unicode))
            {
                CSVDataFile.SaveEISData(writer.BaseStream, eisdata, columnsForEIS);
            }
        }

        /// <summary>
        /// Writes the curves and their method in the multiplexer format, overwriting any existing
        /// file.
        /// </summary>
        public static void SaveMUXFile(string filepath, CalnoRen.Plottables.Curve[] curves, Method method)
        {

            using (StreamWriter writer = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                MuxMeasurementFile.Save(writer.BaseStream, curves, method, false);
            }
        }

        /// <summary>
        /// The EIS data is written with the program name and version from
        /// GetExecutingAssemblyNameAndVersion, overwriting any existing file.
        /// </summary>
        public static void SaveEISData(string filepath, CalnoRen.Plottables.EISData eisData)
        {
            using (StreamWriter writer = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                EISDataFile.Save(string.Format(GetExecutingAssemblyNameAndVersion(), Array.Empty<object>()), eisData, writer.BaseStream, filepath);
            }
        }

        /// <summary>
        /// The editor method's file name is set before saving so it is written into the session. It
        /// holds only the file name, not the folder.
        /// </summary>
        public static void SaveSessionFile(string filepath, CalnoRen.Data.SessionManager sessionManager)
        {            
            sessionManager.MethodForEditor.MethodFilename = new FileInfo(filepath).Name;
            using (StreamWriter writer = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                sessionManager.Save(writer.BaseStream, filepath);
            }
            PrevSaveDialogPath = Path.GetDirectoryName(filepath);
        }

        /// <summary>
        /// Saves to filepath plus the recovery suffix, then copies that file over filepath with
        /// overwrite, so filepath is replaced only after a complete write. The suffixed file is
        /// kept, and every exception, including a failed copy, is swallowed.
        /// </summary>
        public static void SaveRecoveryFile(string filepath, SessionManager sessionManager)
        {
            string recoveryfilepath = filepath + CalnoRen.DataFiles.SessionFile.SESSIONFILE_RECOVERY;
            try
            {
                using (StreamWriter writer = new StreamWriter(recoveryfilepath, false, Encoding.Unicode))
                {
                    sessionManager.Save(writer.BaseStream, recoveryfilepath);
                }

                File.Copy(recoveryfilepath, filepath, true);
                
            }
            catch (Exception) { /* recovery file isn't supposed to show errors. */ }
        }

        /// <summary>
        /// Returns false without saving while a previous save is still running. Handlers are
        /// attached for each run and removed in RunWorkerCompleted, so they do not pile up across
        /// runs.
        /// </summary>
        public static bool SaveRecoveryFileOnBackGroundWorker(string filepath, CalnoRen.Data.SessionManager sessionManager)
        {
            if (Worker.IsBusy)
            {
                return false;
            }
            Worker.DoWork += new DoWorkEventHandler(DoWork);
            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            // The arguments travel as an object array holding the path and then the session, and
            // DoWork unpacks them in the same order.
            Worker.RunWorkerAsync(new object[] { filepath, sessionManager });
            return true;
        }

        /// <summary>
        /// A new delegate for the same static method compares equal to the one added, so -= removes
        /// the handler attached for this run.
        /// </summary>
        static void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Worker.DoWork -= new DoWorkEventHandler(DoWork);
            Worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on the worker's thread, so the recovery save happens while the caller carries on.
        /// </summary>
        static void DoWork(object sender, DoWorkEventArgs e)
        {
            var values = e.Argument as object[];
            var regfilepath = values[0] as string;
            var sessionmanager = values[1] as SessionManager;

            SaveRecoveryFile(regfilepath, sessionmanager);
        }

        /// <summary>
        /// A single worker for the whole class; its IsBusy flag is what keeps recovery saves from
        /// overlapping.
        /// </summary>
        static BackgroundWorker Worker = new BackgroundWorker();

        /// <summary>
        /// Marks a freshly loaded measurement, each of its curves and each of its EIS data as saved
        /// at filepath. The title is the file name with the extension text removed, e.g. run1.x
        /// with extension .x gives run1.
        /// </summary>
        static void UpdatePSetaSavedToFile(string filepath, Measurement m)
        {
            m.SavedToFile = true;
            m.SavedToFilePath = filepath;

            FileInfo info = new FileInfo(filepath);
            m.Title = info.Name.Replace(info.Extension, string.Empty);

            foreach (Curve p in m)
            {
                p.SavedToFile = true;
                p.SavedToFilePath = filepath;
            }
            foreach (EISData p in m.EISdata)
            {
                p.SavedToFile = true;
                p.SavedToFilePath = filepath;
            }
        }
    }
}
