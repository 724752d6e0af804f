using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace CalnoRen.Windows
{
    /// <summary>Helper functions for Loading and Saving</summary>
    public static class LoadSaveHelperFunctions
    {
        /// <summary>
        /// Filter used to filter file for the dialog box when loading this program's method files
        /// </summary>
        public const string LoadMethodDialogFilter = "All method files (*.psmethod;*.pms;*.pmt)|*.psmethod;*.pms;*.pmt|Scan method file (OLD) (*.pms)|*.pms|Time method file (OLD) (*.pmt)|*.pmt";

        /// <summary>Location of PSTrace used in MakeRelative and MakeAbsolute</summary>
        public static string CurrentPath;

        /// <summary>External dll function used in GetNextAvailableDataFilename</summary>
        [DllImport("Shlwapi.dll", SetLastError = true, CharSet = CharSet.Auto)] // pInvoke function
        public static extern bool PathFileExists(StringBuilder path);

        /// <summary>Path of last UI load action</summary>
        public static string PrevLoadDialogPath = string.Empty;
        /// <summary>Path of last UI save action</summary>
        public static string PrevSaveDialogPath = string.Empty;
        /// <summary>Path of last UI method load</summary>
        public static string PrevMethodLoadDialogPath = string.Empty;
        /// <summary>Path of last UI method save</summary>
        public static string PrevMethodSaveDialogPath = string.Empty;

        private static BackgroundWorker _backgroundWorker = new BackgroundWorker();

        public static string FirmwareDefaultFilenameEmStat1 = StringResolver.LookupString(-1962102252);
        public static string DefaultFirmwareFilenameEmStat2 = StringResolver.LookupString(-1962102257);
        public static string DefaultFirmwareFilenameEmStat3 = StringResolver.LookupString(-1962102234);
        public static string DefaultFirmwareFilenameEmStat3P = StringResolver.LookupString(-1962102183);
        public static string DefaultFirmwareFilenameEmStat3BP = StringResolver.LookupString(-1962102157);
        public static string DefaultFirmwareFilenameCalnoRen12 = StringResolver.LookupString(-1962102127);
        public static string DefaultFirmwareFilenameCalnoRen3 = StringResolver.LookupString(-1962102084);
        public static string DefaultFirmwareFilenameCalnoRen4 = StringResolver.LookupString(-1962102063);

        /// <summary>
        /// Gets the directory where this assembly resides.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Makes the given path relative to the current directory of PSTrace
        /// </summary>
        /// <param name="absolutepath">the path to convert</param>
        /// <returns>string relative path</returns>
        public static string MakeRelative(string absolutepath)
        {
            if (string.IsNullOrEmpty(CurrentPath) || string.IsNullOrEmpty(absolutepath)) return absolutepath;

            Uri uri, relativeUri;
            try
            {
                // The trailing separator makes Uri treat the folder as a directory, so the
                // relative URI is worked out against the whole folder and not its parent. Only the
                // folder is made relative here; the file name is added back at the end.
                uri = new Uri(new FileInfo(absolutepath).Directory.FullName + Path.DirectorySeparatorChar);
                // CurrentPath also gets a trailing separator so that a file directly inside it
                // gives an empty relative part, not its last folder name.
                Uri relativeBaseUri = new Uri(CurrentPath + Path.DirectorySeparatorChar);
                relativeUri = relativeBaseUri.MakeRelativeUri(uri);
            }
            catch (UriFormatException)
            {
                return absolutepath;
            }
            // MakeRelativeUri returns escapes such as %20, which are decoded, and '/' separators,
            // which are turned back into Windows ones. For example, CurrentPath C:\App and file
            // C:\App\Data\a.pms give "Data\" + "a.pms".
            return Uri.UnescapeDataString(relativeUri.OriginalString).Replace('/', '\\') + new FileInfo(absolutepath).Name;
        }

        /// <summary>
        /// Replaces part of the filepath with ellipses so that it is maxLength long
        /// </summary>
        /// <param name="fullPath">the path to shorten</param>
        /// <param name="maxLength">maximum length of full path</param>
        /// <returns>Shortened file path</returns>
        public static string ShortenPathForDisplay(string fullPath, int maxLength = 60)
        {
            // Null or empty input comes back as it is, before the length check below can throw.
            if (string.IsNullOrEmpty(fullPath)) return fullPath;
            string[] temp = fullPath.Split(new char[] { '\\' });

            // Below 20 characters there is no room for a drive, an ellipsis and part of a file
            // name, so such limits are rejected.
            if (maxLength < 20)
                throw new Exception("Specify a longer maximum display length than 20");
            // filename
            string sFileName = Path.GetFileName(fullPath);
            if (sFileName == null)
                return string.Empty;
            string shortenedPath = sFileName;
            // A file name that is too long by itself keeps only its last maxLength characters,
            // behind "...".
            if (shortenedPath.Length > maxLength)
                shortenedPath = "..." + shortenedPath.Substring(shortenedPath.Length - maxLength, maxLength);

            // the rest
            int k = maxLength - shortenedPath.Length;
            // The loop starts one element before the end because the last element is the file
            // name, which is already in shortenedPath. It walks folders from the innermost
            // outwards and stops at the first one that does not fit.
            for (int i = temp.Length - 1; i > 0; )
            {
                i--;
                if ((temp[i] + '\\' + shortenedPath).Length < k)
                    shortenedPath = temp[i] + '\\' + shortenedPath;
                else
                {
                    // When a folder does not fit, the first element (normally the drive) is kept
                    // and "..." stands for everything in between, e.g. "C:\...Data\a.pms".
                    shortenedPath = temp[0] + '\\' + "..." + shortenedPath;
                    break;
                }
            }
            return shortenedPath;
        }

        /// <summary>
        /// Save a string to a file
        /// </summary>
        /// <param name="contents">string containing text to write</param>
        /// <param name="filepath">file path to write to</param>
        public static void SaveStringToFile(string contents, string filepath)
        {
            // The file is always overwritten, using the encoding shared with the other data files.
            SaveStringToFile(contents, filepath, DataFile.DefaultEncoding);
        }

        /// <summary>
        /// Save a string to a file using a specific encoding
        /// </summary>
        public static void SaveStringToFile(string contents, string filepath, Encoding encoding)
        {
            // Passing false for append replaces any existing file instead of adding to it.
            using (StreamWriter file = new StreamWriter(filepath, false, encoding))
            {
                // grant permission to write to the file
                System.Security.Permissions.FileIOPermission saveBlobPermission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.AllAccess, filepath);
                saveBlobPermission.Assert();

                // write to the file
                file.Write(contents);
            }
        }

        /// <summary>
        /// Get the product name and version of the assembly
        /// </summary>
        public static string GetExecutingAssemblyNameAndVersion()
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            string version = versionInfo.ProductVersion;
            return string.Format("{0} v{1}", versionInfo.ProductName, version);
        }

        /// <summary>
        /// Makes the given path absolute
        /// </summary>
        /// <param name="inputpath">file path to convert</param>
        /// <returns>Absolute file path</returns>
        public static string MakeAbsolute(string inputpath)
        {
            // An empty input resolves to the program folder itself.
            if (string.IsNullOrEmpty(inputpath))
                return CurrentPath;

            // Without a known program folder there is nothing to resolve against, so the input is
            // returned unchanged.
            if (string.IsNullOrEmpty(CurrentPath))
                return inputpath;

            // already absolute
            if (inputpath.Length > 1 && inputpath[1] == ':')
                return inputpath;

            string absolutePath = string.Empty;
            string[] cpath = CurrentPath.Split(new[] { '\\' });
            // Each "..\" step becomes a '?' to split on, so the loop below drops one trailing folder
            // of the program folder per step and the last part is joined under what is left. For
            // example, CurrentPath C:\App\Bin and "..\Data\a.pms" give C:\App\Data\a.pms.
            string[] path = inputpath.Replace(".." + Path.DirectorySeparatorChar, "?").Split('?');
            for (int i = 0; i < cpath.Length - path.Length + 1; i++)
                absolutePath += cpath[i] + Path.DirectorySeparatorChar;
            if (path.Length > 0)
            {
                FileInfo fi;
                try
                {
                    // FileInfo normalises the joined path. Characters it rejects make the method
                    // return the input unchanged.
                    fi = new FileInfo(absolutePath + path[path.Length - 1]);
                }
                catch (Exception)
                {
                    return inputpath;
                }
                return fi.FullName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds the given extension to the file path if the file doesn't already exist
        /// </summary>
        public static string GetNextAvailableDataFilename(string filepath, string extension)
        {
            // Every known data extension is removed, wherever it occurs in the path, so the
            // counter suffix goes before the extension and is never appended after an old one.
            filepath = filepath.Replace(extension, string.Empty);
            filepath = filepath.Replace(".pssession", string.Empty);
            filepath = filepath.Replace(".pmscurve", string.Empty);
            filepath = filepath.Replace(".pmsdata", string.Empty);
            filepath = filepath.Replace(".pmsanalysisresult", string.Empty);
            filepath = filepath.Replace(".pmseis", string.Empty);
            filepath = filepath.Replace(".csv", string.Empty);
            // The plain name is tried first; a suffix is added only if that file already exists.
            StringBuilder path = new StringBuilder(filepath + extension);
            if (!PathFileExists(path))
                return path.ToString();
            // The loop has no upper bound and counts _1, _2, ... until a free name is found. For
            // example, with run.pssession and run_1.pssession already present, "run.pssession"
            // becomes run_2.pssession.
            for (int i = 1; ; i++)
            {
                path = new StringBuilder(filepath + "_" + i);
                path.Append(extension);
                if (!PathFileExists(path))
                    break;
            }
            return path.ToString();
        }

        /// <summary>
        /// Get a data resource that is embedded inline into this assembly
        /// </summary>
        public static Stream GetResource(string filename)
        {
            Assembly thisExe;
            // Resources are read from the assembly that called this method, not from this one, so
            // the name must be the caller's full manifest resource name. An unknown name gives
            // null.
            thisExe = Assembly.GetCallingAssembly();

            return thisExe.GetManifestResourceStream(filename);
        }

        /// <summary>
        /// Change a full path to a relative path
        /// </summary>
        public static string GetRelativeFilePath(string fullpath)
        {
            Uri currentdir;
            string relativepath = string.Empty;
            try
            {
                currentdir = new Uri(@"c:\PATH\RELATIVE\TO\SOMEFILE.TXT");
                Uri targetfile = new Uri(@"c:\PATH\MYFILE.TXT");

                string relative = targetfile.MakeRelativeUri(currentdir).ToString();
                Console.WriteLine(relative);
            }
            catch (Exception) { }
            return relativepath;
        }

        /// <summary>
        /// Converts specified string to a valid filename by removing invalid characters
        /// </summary>
        /// <param name="filename">original file name which may contain invalid characters</param>
        /// <returns>valid filename without unsupported characters</returns>
        public static string GetValidFilename(string filename)
        {
            // Only characters are removed, never replaced, so "a:b?.csv" becomes "ab.csv". An
            // input made only of invalid characters gives an empty string.
            var invalid = Path.GetInvalidFileNameChars();
            return new string(filename.Where(c => !invalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// Saves a given method to the disk
        /// </summary>
        /// <param name="method">method to save</param>
        /// <param name="filepath">path of file to save to</param>
        public static void SaveMethod(Method method, string filepath)
        {
            // Method files are written as Unicode and overwrite any existing file. The running
            // program's name and version are stored in the file.
            using (StreamWriter file = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                MethodFile2.Save(method, file.BaseStream, filepath, true, GetExecutingAssemblyNameAndVersion());
            }
        }


        /// <summary>
        /// Same as the overload above, except the caller supplies the version text written into the
        /// file.
        /// </summary>
        public static void SaveMethod(Method method, string filepath, string versionSDK)
        {
            using (StreamWriter file = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                MethodFile2.Save(method, file.BaseStream, filepath, true, versionSDK);
            }
        }

        /// <summary>
        /// Tries to load a method file
        /// </summary>
        /// <param name="filepath">path of method file to load</param>
        /// <param name="isCorrosion">indicated if is corrosion file</param>
        /// <returns>loaded method</returns>
        public static Method LoadMethod(string filepath, bool isCorrosion = false)
        {
            Method m;
            using (StreamReader file = new StreamReader(filepath))
            {
                // The extension decides the reader: the newer method format goes to MethodFile2,
                // and everything else goes to the older MethodFile parser, which also handles the
                // corrosion flag.
                if (filepath.EndsWith(StringResolver.LookupString(-1962101295)))
                {
                    m = MethodFile2.FromStream(file);
                }
                else
                {
                    m = CalnoRen.DataFiles.MethodFile.FromStream(file, filepath, isCorrosion).Method;
                }
                // The full path is stored here, whereas session load and save store only the file
                // name.
                m.MethodFilename = filepath;
                return m;
            }

        }

        /// <summary>
        /// Load any data format file
        /// </summary>
        public static void LoadDataAnyFormat(SessionManager sm, string filepath, bool add = false, bool isCorrosion = false)
        {
            string ext = Path.GetExtension(filepath).ToLower();
            // A path without an extension loads nothing and also leaves the current measurements
            // untouched, because clearing happens only after this check.
            if (string.IsNullOrEmpty(ext)) return;
            // Unless add is set, existing measurements are cleared before loading, so a failed
            // load can leave the session empty.
            if (!add) sm.ClearMeasurements();

            if (ext == ".pmsdata")
            {
                Measurement m = new Measurement();
                m.AddEISdata(LoadEISData(filepath), false);
                sm.AddMeasurement(m, false, false);
                return;
            }
            if (ext == ".pmeis")
            {
                Measurement m = LoadMuxMeasurementFile(filepath, isCorrosion);
                sm.AddMeasurement(m, false, false);
                return;
            }
            if (ext == ".pmsanalysisresult")
            {
                Measurement m = LoadAnalysisFile(filepath);
                sm.AddMeasurement(m, false, false);
                return;
            }
            if (ext == ".pmt" || ext == ".pms")
            {
                CurveFile c = LoadCurve(filepath, isCorrosion);
                Measurement m = new Measurement(c.Method);
                m.AddCurve(c.Curve);
                sm.AddMeasurement(m, false, false);
                return;
            }

            if (ext == ".pssession")
            {
                // Session files are read as Unicode, matching how SaveSessionFile writes them. The
                // add flag is passed on so the session itself decides whether to merge.
                using (StreamReader sr = new StreamReader(filepath, Encoding.Unicode))
                {
                    sm.Load(sr.BaseStream, filepath, add);
                }
            }
        }

        /// <summary>
        /// Load a single data curve
        /// </summary>
        public static CurveFile LoadCurve(string filepath, bool isCorrorsion = false)
        {
            MethodFileType methodFileType;
            // The method is loaded first because the curve parser needs it to read the data file.
            Method c = LoadMethodFromDataFilePath(filepath, out methodFileType, isCorrorsion);
            using (StreamReader file = new StreamReader(filepath))
            {
                return new CurveFile(file, c, filepath);
            }
        }

        /// <summary>
        /// Load a MUX meausurement file
        /// </summary>
        public static Measurement LoadMuxMeasurementFile(string filepath, bool isCorrorsion = false)
        {
            MethodFileType methodfiletype;
            Method c = LoadMethodFromDataFilePath(filepath, out methodfiletype, isCorrorsion);
            using (StreamReader sr = new StreamReader(filepath))
            {
                Measurement m = new MuxMeasurementFile(c, sr).Measurement;
                LoadMeasurementCorrectSaveAndSpectralPaths(filepath, m);
                return m;
            }
        }

        /// <summary>
        /// Load a session data file
        /// </summary>
        public static SessionManager LoadSessionFile(string filepath, bool showdialog = false)
        {
            SessionManager sm = new SessionManager();
            // Unicode here must match the encoding used by SaveSessionFile.
            using (StreamReader file = new StreamReader(filepath, Encoding.Unicode)) //Encoding changed from default to unicode after version 5.312
            {
                sm.Load(file.BaseStream, filepath, false);
            }

            // Only the file name, not the full path, becomes the editor's method name.
            sm.MethodForEditor.MethodFilename = new FileInfo(filepath).Name;
            return sm;
        }

        /// <summary>
        /// Load an analysis file (internal)
        /// </summary>
        public static Measurement LoadAnalysisFile(string filepath)
        {
            MethodFileType methodfiletype;
            Method c = LoadMethodFromDataFilePath(filepath, out methodfiletype, false);
            using (StreamReader sr = new StreamReader(filepath))
            {
                Measurement m = new AnalysisMeasurementFile(c, sr.BaseStream).Measurement;
                LoadMeasurementCorrectSaveAndSpectralPaths(filepath, m);
                return m;
            }
        }

        private static Method LoadMethodFromDataFilePath(string filepath, out MethodFileType methodfiletype, bool isCorrorsion)
        {
            // A method file with the same base name next to the data file is used when one exists.
            string methodfile = GetMethodPathFromDataFilePath(filepath, out methodfiletype);
            if (string.IsNullOrEmpty(methodfile))
            {
                // No accompanying method file was found, creating an empty method instance.
                methodfiletype = MethodFileType.Unknown;
                // Without a companion method file, a default method is chosen from the data file's
                // extension so that parsing can still go ahead.
                switch (Path.GetExtension(filepath).ToLower())
                {
                    case (".pmscurve"):
                        return new ImpedimetricMethod();
                    case (".pmeis"):
                        return new AmperometricDetection();
                    case (".pmt"):
                        return new AmperometricDetection();
                    case (".pms"):
                        return new AmperometricDetection();
                    case (".pmsanalysisresult"):
                        return new LinearSweep();
                }
            }
            return LoadMethod(methodfile, isCorrorsion);
        }

        private static string GetMethodPathFromDataFilePath(string filepath, out MethodFileType methodfiletype)
        {
            // The old .pmt/.pms extensions are removed first so that ChangeExtension acts on the
            // base name. Only a whole extension at the end is removed: "x.pmsanalysisresult" keeps
            // its name and looks for "x.psmethod".
            if (filepath.EndsWith(".pmt")) filepath = filepath.Substring(0, filepath.Length - 4);
            if (filepath.EndsWith(".pms")) filepath = filepath.Substring(0, filepath.Length - 4);
            methodfiletype = MethodFileType.Unknown;

            // The search order is newer format, then scan, then time, and the first file found
            // wins. A match in the newer format leaves the type as Unknown.
            string test = Path.ChangeExtension(filepath, StringResolver.LookupString(-1962101295));
            if (File.Exists(test))
                return test;

            test = Path.ChangeExtension(filepath, MethodFile.ScanMethodExtension);
            if (File.Exists(test))
            {
                methodfiletype = MethodFileType.MethodFileOldPms;
                return test;
            }

            test = Path.ChangeExtension(filepath, MethodFile.TimeMethodExtension);
            if (File.Exists(test))
            {
                methodfiletype = MethodFileType.MethodFileOldPmt;
                return test;
            }
            // An empty result means no companion method file exists.
            return string.Empty;
        }

        /// <summary>
        /// Load Electrochemical Impedance Spectroscopy data
        /// </summary> 
        /// <param name="filepath">Filepath of EISdata file</param>
        public static EISData LoadEISData(string filepath)
        {
            using (StreamReader file = new StreamReader(filepath))
            {
                EISData eisdata = EISDataFile.FromStream(file.BaseStream);
                // The source path is recorded so that later saves and the UI can refer back to
                // this file.
                eisdata.SavedToFilePath = filepath;
                return eisdata;
            }
        }

        /// <summary>
        /// Save a list of curves to CSV
        /// </summary>
        public static void SaveCurvesCSV(string filepath, string notes, Dictionary<Curve, Measurement> curves, bool append = false)
        {
            // With append set, the CSV is added to the end of an existing file instead of
            // replacing it.
            using (StreamWriter file = new StreamWriter(filepath, append, Encoding.Unicode))
            {
                CSVDataFile.SaveCurves(file.BaseStream, notes, curves);
            }
        }
        /// <summary>
        /// Save a list of EIS data to CSV
        /// </summary>
        public static void SaveEISDataCSV(string filepath, Dictionary<Measurement, List<EISData>> eisdata, CSVDataFile.EnumEISDataColumns columnsForEIS, bool append = false)
        {
            using (StreamWriter file = new StreamWriter(filepath, append, Encoding.Unicode))
            {
                CSVDataFile.SaveEISData(file.BaseStream, eisdata, columnsForEIS);
            }
        }

        /// <summary>
        /// Save to MUX file format
        /// </summary>
        public static void SaveMUXFile(string filepath, Curve[] curves, Method method)
        {
            using (StreamWriter file = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                MuxMeasurementFile.Save(file.BaseStream, curves, method, false);
            }
        }
        /// <summary>
        /// Save EIS data to file
        /// </summary>
        public static void SaveEISData(string filepath, EISData eisData)
        {
            using (StreamWriter file = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                string version = string.Format(GetExecutingAssemblyNameAndVersion());
                EISDataFile.Save(version, eisData, file.BaseStream, filepath);
            }
        }

        /// <summary>
        /// Save to session file
        /// </summary>
        public static void SaveSessionFile(string filepath, SessionManager sessionManager)
        {
            // The session file name is stored inside the session before saving, so it is written
            // into the file.
            sessionManager.MethodForEditor.MethodFilename = new FileInfo(filepath).Name;
            using (StreamWriter file = new StreamWriter(filepath, false, Encoding.Unicode))
            {
                sessionManager.Save(file.BaseStream, filepath);
            }
            // The folder is remembered so the next save dialog opens there.
            PrevSaveDialogPath = Path.GetDirectoryName(filepath);
        }

        /// <summary>
        /// Creates the directory if it does not exist yet
        /// </summary>
        public static DirectoryInfo createNewDirectory(string filePath)
        {
            DirectoryInfo directory = new DirectoryInfo(filePath);
            try
            {
                if (!Directory.Exists(filePath))
                    directory.Create();
            }
            catch (Exception)
            {
                // Any failure while creating the folder is reported as a single message, and the
                // original exception is not kept.
                throw new Exception(StringResolver.LookupString(-1962101741));
            }
            return directory;
        }

        /// <summary>
        /// Save a recovery file
        /// </summary>
        public static void SaveRecoveryFile(string filepath, SessionManager sessionManager)
        {
            // The session is written to a .tmp file first and then copied over the target, so the
            // recovery file is replaced only by a fully written copy.
            string recoveryTempFile = filepath + ".tmp";
            try
            {
                using (StreamWriter file = new StreamWriter(recoveryTempFile, false, Encoding.Unicode))
                {
                    sessionManager.Save(file.BaseStream, recoveryTempFile);
                }
                File.Copy(recoveryTempFile, filepath, true);
            }
            catch (Exception)
            {
            }
        }

        public static bool SaveRecoveryFileOnBackGroundWorker(string filepath, SessionManager sessionManager)
        {
            // Only one background save runs at a time. A request made while one is running is
            // dropped, and false tells the caller it was skipped.
            if (_backgroundWorker.IsBusy)
                return false;
            // The handlers are attached for each run and removed on completion, so they never pile
            // up and OnDoWork runs once per save.
            _backgroundWorker.DoWork += new DoWorkEventHandler(OnDoWork);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnRunWorkerCompleted);

            _backgroundWorker.RunWorkerAsync(new object[] { filepath, sessionManager });
            return true;
        }

        static void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Removing the handlers here restores the detached state that the next call expects.
            _backgroundWorker.DoWork -= new DoWorkEventHandler(OnDoWork);
            _backgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(OnRunWorkerCompleted);
        }

        static void OnDoWork(object sender, DoWorkEventArgs e)
        {
            // The argument layout is [filepath, sessionManager], as packed by
            // SaveRecoveryFileOnBackGroundWorker.
            object[] args = e.Argument as object[];
            string filepath = args[0] as string;
            SessionManager sessionManager = args[1] as SessionManager;

            // The same tmp-then-copy sequence as SaveRecoveryFile, run on the worker thread.
            // Errors are ignored here too.
            SaveRecoveryFile(filepath, sessionManager);
        }

        /// <summary>
        /// Sets the saved file path and title of the measurement and the saved file path of its curves and EIS data.
        /// </summary>
        private static void LoadMeasurementCorrectSaveAndSpectralPaths(string filepath, Measurement m)
        {
            m.SavedToFilePath = filepath;
            FileInfo file = new FileInfo(filepath);
            // The title is the file name without its extension, e.g. "scan1.pmeis" gives "scan1".
            m.Title = file.Name.Replace(file.Extension, string.Empty);
            // Every curve and EIS item points at the file it was loaded from.
            foreach (Curve c in m)
            {
                c.SavedToFilePath = filepath;
            }
            foreach (EISData eisdata in m.EISdata)
            {
                eisdata.SavedToFilePath = filepath;
            }
        }
    }
}
