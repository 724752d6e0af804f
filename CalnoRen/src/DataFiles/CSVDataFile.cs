/*
 * Writes curves and EIS data as comma separated text to a stream the caller owns, and the stream
 * stays open after writing. SaveCurves gives each curve a pair of columns and pads shorter curves
 * with empty cells. SaveEISData writes one block per EIS data set, and flags choose its columns.
 * Both pass headers through Quote and numbers through Format, so text that holds a comma or a
 * quote is quoted and numbers use the invariant culture with eight significant digits.
 */
namespace CalnoRen.DataFiles
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using CalnoRen.Data;
    using CalnoRen.Plottables;

    /// <summary>
    /// Exports curves and EIS data as comma separated text in <see cref="DataFile.DefaultEncoding"/>.
    /// </summary>
    public class CSVDataFile : DataFile
    {
        /// <summary>
        /// Optional columns of an EIS export; frequency is always written.
        /// </summary>
        [Flags]
        public enum EnumEISDataColumns
        {
            /// <summary>
            /// Each member is its own bit, so columns can be combined with |. None selects no
            /// optional column, which leaves only the frequency column.
            /// </summary>
            None = 0,
            Phase = 1 << 0,
            SecondsSince1970 = 1 << 1,
            ReZ = 1 << 2,
            ImZ = 1 << 3,
            AbsZ = 1 << 4,
            ReCs = 1 << 5,
            ImCs = 1 << 6,
            ReCp = 1 << 7,
            ImCp = 1 << 8,
            Y = 1 << 9,
            ReY = 1 << 10,
            ImZA = 1 << 11,
            ReZA = 1 << 12,
            Mean = 1 << 13,
            ThresholdCode = 1 << 14,
        }

        /// <summary>The columns used for EIS exports.</summary>
        public static EnumEISDataColumns ColumnsForEIS = EnumEISDataColumns.Phase | EnumEISDataColumns.ReZ | EnumEISDataColumns.ImZ | EnumEISDataColumns.AbsZ;

        /// <summary>
        /// Used between cells and also by Quote, which checks for it to decide whether a text must
        /// be quoted.
        /// </summary>
        public const string Separator = ",";

        public static void SaveCurves(Stream fileStream, Dictionary<Curve, Measurement> curves)
        {
            // Passing null notes means no notes line is written.
            SaveCurves(fileStream, null, curves);
        }

        /// <summary>
        /// Writes the curves side by side, an x and a y column per curve: a line with the notes
        /// (when given), a line with the curve titles, a line with the axis names and units, then
        /// the values. Shorter curves leave their columns empty.
        /// </summary>
        public static void SaveCurves(Stream fileStream, string notes, Dictionary<Curve, Measurement> curves)
        {
            // The last argument leaves the caller's stream open after the writer is disposed, and
            // disposing it also flushes the text.
            using (var sw = new StreamWriter(fileStream, DefaultEncoding, 4096, true))
            {
                // The order of the keys fixes the order of the column pairs in every line.
                var list = curves.Keys.ToList();
                if (!string.IsNullOrEmpty(notes))
                    sw.WriteLine(notes.Replace(Environment.NewLine, " "));
                // Each title is followed by an extra separator, so it spans two cells above its x
                // and y columns; titles A and B give "A,,B,".
                sw.WriteLine(string.Join(Separator, list.Select(c => Quote(c.Title) + Separator)));
                sw.WriteLine(string.Join(Separator, list.Select(c => Quote(AxisHeader(c.XAxisDataArray)) + Separator + Quote(AxisHeader(c.YAxisDataArray)))));
                // The row count is the longest curve. The guard is needed because Max throws on an
                // empty list, so no curves means no data lines.
                int rows = list.Count == 0 ? 0 : list.Max(c => c.NPoints);
                for (int i = 0; i < rows; i++)
                {
                    // A curve without point i writes only a separator, which is two empty cells,
                    // so later curves stay in their columns; curves of 3 and 5 points give rows 3
                    // and 4 that start with ",,".
                    sw.WriteLine(string.Join(Separator, list.Select(c => i < c.NPoints
                        ? Format(c.GetXValue(i)) + Separator + Format(c.GetYValue(i))
                        : Separator)));
                }
            }
        }

        /// <summary>
        /// Writes each EIS data set as a block: its title, a header line and one line per
        /// frequency with the frequency and the selected columns.
        /// </summary>
        public static void SaveEISData(Stream fileStream, Dictionary<Measurement, List<EISData>> eisData, EnumEISDataColumns columns)
        {
            using (var sw = new StreamWriter(fileStream, DefaultEncoding, 4096, true))
            {
                foreach (var pair in eisData)
                {
                    foreach (var eis in pair.Value)
                    {
                        var set = eis.EISDataSet;
                        sw.WriteLine(Quote(eis.Title));
                        var header = new List<string> { "Frequency (Hz)" };
                        var values = new List<Func<int, double>>();
                        // These local helpers read one value of this data set at index i. The
                        // lambdas added below capture them and are called once per data line.
                        double Get(EISData.EISValueType t, int i) => eis.GetDataValue(t, i);
                        // Angular frequency ω = 2πf; at 100 Hz this is about 628.3 rad/s.
                        double Omega(int i) => 2 * Math.PI * Get(EISData.EISValueType.Freq, i);
                        // Uses the area of the measurement's method, or 1 when there is no
                        // measurement or method, so the Z·A columns then equal Z' and -Z''.
                        float area = pair.Key?.Method?.Area ?? 1f;
                        // Adds a header and its value function only when the flag is selected, so
                        // both lists keep the same length and order, which each data line relies
                        // on.
                        void Add(EnumEISDataColumns flag, string name, Func<int, double> f)
                        {
                            if (columns.HasFlag(flag)) { header.Add(name); values.Add(f); }
                        }
                        // The time column needs both the flag and a time array in the set. Each
                        // time is added to the measurement's start in seconds since 1970 UTC, or
                        // to 0 when there is no measurement.
                        if (columns.HasFlag(EnumEISDataColumns.SecondsSince1970) && set.ContainsArrayType(DataArrayType.Time))
                        {
                            double start = pair.Key == null ? 0 : (pair.Key.TimeStamp.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                            header.Add("Time (s since 1970)");
                            values.Add(i => start + Get(EISData.EISValueType.Time, i));
                        }
                        Add(EnumEISDataColumns.Phase, "-Phase (°)", i => Get(EISData.EISValueType.MinPhase, i));
                        Add(EnumEISDataColumns.ReZ, "Z' (Ω)", i => Get(EISData.EISValueType.ZRe, i));
                        Add(EnumEISDataColumns.ImZ, "-Z'' (Ω)", i => Get(EISData.EISValueType.ZIm, i));
                        Add(EnumEISDataColumns.AbsZ, "Z (Ω)", i => Get(EISData.EISValueType.Z, i));
                        Add(EnumEISDataColumns.ReCs, "Cs' (F)", i => Get(EISData.EISValueType.CsRe, i));
                        Add(EnumEISDataColumns.ImCs, "-Cs'' (F)", i => Get(EISData.EISValueType.CsIm, i));
                        // Parallel (complex) capacitance C = Y / (jω).
                        Add(EnumEISDataColumns.ReCp, "Cp' (F)", i => Get(EISData.EISValueType.YIm, i) / Omega(i));
                        // From C = Y/(jω) follow Cp' = Y''/ω and -Cp'' = Y'/ω; for example Y' =
                        // 1e-3 S at ω = 1000 rad/s gives 1e-6 F.
                        Add(EnumEISDataColumns.ImCp, "-Cp'' (F)", i => Get(EISData.EISValueType.YRe, i) / Omega(i));
                        Add(EnumEISDataColumns.Y, "Y (S)", i => Get(EISData.EISValueType.Y, i));
                        Add(EnumEISDataColumns.ReY, "Y' (S)", i => Get(EISData.EISValueType.YRe, i));
                        // Impedance times area; Z' = 50 Ω with area 0.2 gives 10.
                        Add(EnumEISDataColumns.ReZA, "Z'·A (Ω·cm²)", i => Get(EISData.EISValueType.ZRe, i) * area);
                        Add(EnumEISDataColumns.ImZA, "-Z''·A (Ω·cm²)", i => Get(EISData.EISValueType.ZIm, i) * area);
                        // Like the time column, the mean column needs its array in the set; lines
                        // beyond the length of the mean array write NaN.
                        if (columns.HasFlag(EnumEISDataColumns.Mean) && set.ContainsArrayType(DataArrayType.ymean))
                        {
                            var mean = set.GetLastOfType(DataArrayType.ymean);
                            header.Add("Mean");
                            values.Add(i => i < mean.Count ? mean[i].Value : double.NaN);
                        }
                        // The frequency header comes first, matching the frequency value that
                        // starts each data line.
                        sw.WriteLine(string.Join(Separator, header.Select(Quote)));
                        // The row count comes from the last frequency array; with none, the block
                        // has only its title and header line.
                        int n = set.GetLastOfType(DataArrayType.Frequency)?.Count ?? 0;
                        for (int i = 0; i < n; i++)
                            sw.WriteLine(Format(Get(EISData.EISValueType.Freq, i)) + string.Concat(values.Select(f => Separator + Format(f(i)))));
                        // An empty line separates the blocks.
                        sw.WriteLine();
                    }
                }
            }
        }

        private static string AxisHeader(DataArray array)
        {
            var unit = array?.Unit?.ToString();
            // Gives "Description (unit)", or only the description when the unit text is empty or
            // missing, and an empty string for a null array.
            return string.IsNullOrEmpty(unit) ? array?.Description ?? string.Empty : $"{array.Description} ({unit})";
        }

        /// <summary>
        /// Eight significant digits in the invariant culture, so 1234.56789 becomes 1234.5679.
        /// </summary>
        private static string Format(double value) => value.ToString("G8", NumberFormat);

        /// <summary>
        /// Quotes only text that holds the separator or a double quote, doubling inner quotes:
        /// a,b"c becomes "a,b""c". Null gives an empty cell.
        /// </summary>
        private static string Quote(string s) => s == null ? string.Empty : (s.Contains(Separator) || s.Contains("\"") ? "\"" + s.Replace("\"", "\"\"") + "\"" : s);
    }
}
