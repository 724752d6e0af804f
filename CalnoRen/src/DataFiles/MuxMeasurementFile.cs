namespace CalnoRen.DataFiles
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using CalnoRen.Plottables;

    /// <summary>
    /// Text file with the curves of a multiplexer measurement (one curve per channel): two note
    /// lines, the line "Curves", a line with one "channel|title" caption per curve (tab
    /// separated), then per line an x and a y column for every curve ("NaN" where a curve has
    /// no point).
    /// </summary>
    public class MuxMeasurementFile : MeasurementFile
    {
        public const string MULTIPLEXERMEASUREMENTFILE_EXTENSION = ".mux";
        internal const string CurvesLine = "Curves";

        public MuxMeasurementFile(Method method, StreamReader file)
        {
            Measurement.Method = method;
            Load(this, file);
        }

        protected MuxMeasurementFile() { }

        /// <summary>Reads the curves of a file in this layout into the measurement.</summary>
        internal static void Load(MeasurementFile target, StreamReader file)
        {
            string line = file.ReadLine();
            var notes = new List<string>();
            while (line != null && line != CurvesLine)
            {
                notes.Add(line);
                line = file.ReadLine();
            }
            if (line == null)
                throw new FormatException("No curves in the file.");
            if (target.Measurement.Method != null && notes.Count > 0)
                target.Measurement.Method.Notes = string.Join(Environment.NewLine, notes.Where(n => n.Length > 0));
            string[] captions = (file.ReadLine() ?? string.Empty).Split('\t');
            var titles = captions.Select(c => c.Contains("|") ? c.Substring(c.IndexOf('|') + 1) : c).ToList();
            target.LoadCurvesFrom(captions, file, captions.Length, titles);
        }

        /// <summary>
        /// Writes the curves; with headerless set only the data lines are written (to add to a
        /// file that already has its header).
        /// </summary>
        public static void Save(Stream fileStream, Curve[] curves, Method method, bool headerless)
        {
            using (var file = new StreamWriter(fileStream, DefaultEncoding, 4096, true))
            {
                if (!headerless)
                {
                    file.WriteLine((method?.Notes ?? string.Empty).Replace(Environment.NewLine, " "));
                    file.WriteLine(string.Empty);
                    file.WriteLine(CurvesLine);
                    file.WriteLine(string.Join("\t", curves.Select((c, i) => $"{(c.MuxChannel >= 0 ? c.MuxChannel : i)}|{c.Title}")));
                }
                int rows = curves.Length == 0 ? 0 : curves.Max(c => c.NPoints);
                for (int r = 0; r < rows; r++)
                {
                    file.WriteLine(string.Join(" ", curves.Select(c => r < c.NPoints
                        ? c.GetXValue(r).ToString("R", NumberFormat) + " " + c.GetYValue(r).ToString("R", NumberFormat)
                        : float.NaN.ToString(NumberFormat) + " " + float.NaN.ToString(NumberFormat))));
                }
            }
        }
    }

    /// <summary>
    /// File with one curve and the method it was measured with, in the layout of
    /// <see cref="MuxMeasurementFile"/>.
    /// </summary>
    public class CurveFile : MeasurementFile
    {
        public const string CURVEFILE_DISPLAY_EXTENSION = ".pss";

        public CurveFile(StreamReader file, Method method, string filepath)
        {
            Measurement.Method = method;
            MuxMeasurementFile.Load(this, file);
            Curve = Measurement.GetCurveArray().FirstOrDefault();
            if (Curve != null)
                Curve.SavedToFilePath = filepath;
        }

        public Method Method => Measurement.Method;

        /// <summary>The curve in the file (null when the file holds no points).</summary>
        public readonly Curve Curve;
    }

    /// <summary>Compressed measurement file (its extension is recognised).</summary>
    public static class CompressedMeasurementFile2
    {
        public const string COMPRESSEDMEASUREMENTFILE2_EXTENSION = ".pssz";
    }

    /// <summary>Compressed EIS data file (its extension is recognised).</summary>
    public static class CompressedEISDataFile
    {
        public const string COMPRESSEDEISDATAFILE2_EXTENSION = ".pseisz";
    }

    /// <summary>EIS chart file (its extension is recognised).</summary>
    public static class EISChartFile
    {
        public const string EIS_CHART_EXTENSION = ".pseischart";
    }
}
