/*
 * Reads and writes a plain-text analysis result made of two header lines, six pairs of true/false
 * flags for the blank and five further curves, two counts, and one space-separated row per point.
 * Each row holds a potential followed by six current values. Load turns these columns into data
 * arrays on the measurement and builds a curve for each flagged column. The obsolete Save writes
 * the same layout from the measurement's curves and pads any absent slot with a zero-valued curve.
 * The method must be on the measurement before Load runs, because array units, axes and the title
 * come from it.
 */
using System;
using System.IO;
using CalnoRen.Data;
using CalnoRen.Calculations;

namespace CalnoRen.DataFiles
{
    public class AnalysisMeasurementFile: MeasurementFile
    {
        public const string ANALYSISFILE_EXTENSION = ".pmsanalysisresult";

        /// <summary>
        /// The method is assigned before Load because Load reads its default Y unit and axis, and
        /// its type decides the title.
        /// </summary>
        public AnalysisMeasurementFile(Method m, Stream fileStream)
        {
            this.Measurement.Method = m;
            Load(fileStream);
        }

        public AnalysisMeasurementFile(Measurement m) : base(m)
        {
        }
   
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool[] curveFlags = new bool[6];
        public void Load(Stream fileStream)
        {
            var reader = new StreamReader(fileStream);
            // These two skipped header lines are the ones Save fills with the method notes and an
            // empty line.
            reader.ReadLine();
            reader.ReadLine();
            var isPresent = new bool[6];

            for (int i = 0; i < 6; i++)
            {
                isPresent[i] = DataFile.ToBool(reader.ReadLine());
                curveFlags[i] = DataFile.ToBool(reader.ReadLine());
            }

            // The number of points loaded comes from the data rows read until end of stream, not
            // from these counts.
            var nCurves = Convert.ToInt16(reader.ReadLine());
            var nPoints = Convert.ToInt16(reader.ReadLine());

            var m = this.Measurement.Method as ScanMethod;

            if (m != null)
                Measurement.Title = $"{m.ToShortString()} {m.Determination} Measurement";
            Measurement.ClearCurves();

            // Index 0 holds potentials and indices 1 to 6 hold the six current columns in file
            // order, so column j of a row lands in arrays[j].
            var arrays = new DataArray[7];

            arrays[0] = new DataArrayPotentials("Potential", DataArrayType.Potential);
            this.Measurement.DataSet.AddArray(DataArrayType.Potential, arrays[0], false);
            for (int i = 1; i < 7; i++)
            {
                // Array j is named after MeasType j + 1, which matches the MeasType i + 2 given
                // below to the curve built from arrays[i + 1].
                arrays[i] = new DataArray(((MeasType)(i + 1)).ToString(), Measurement.Method.DefaultYUnit, Measurement.Method.DefaultYAxis);
                Measurement.DataSet.AddDataArray(arrays[i]);
            }

            while (reader.EndOfStream == false)
            {
                var line = reader.ReadLine();

                if (!(line is null))
                {
                    var lineSplit = line.Split(' ');

                    this.Measurement.DataSet.GetLastPotentialDataArray().Add(new GenericValue(DataFile.ToSingle(lineSplit[0])));
                    for (int j = 1; j < 7; j++)
                    {
                        // Rows shorter than seven tokens are padded with zero, and tokens past the
                        // seventh are ignored. For example, "0.1 2.5 3.0" gives potential 0.1,
                        // puts 2.5 and 3.0 in arrays 1 and 2, and puts 0 in arrays 3 to 6.
                        float curval = j < lineSplit.Length ? DataFile.ToSingle(lineSplit[j]) : 0;
                        arrays[j].Add(new GenericValue(curval));
                    }
                }
            }

            // Flag 0 marks the blank curve, built from arrays[1] and added before the other
            // curves.
            if (isPresent[0])
            {
                var baselineCurve = new CalnoRen.Plottables.Curve(Measurement.DataSet.GetLastPotentialDataArray(), arrays[1], Resources.CalcBlankSubtraction, true);
                baselineCurve.Title = MeasType.Blank.ToString();
                baselineCurve.MeasType = MeasType.Blank;
                this.Measurement.AddCurve(baselineCurve);
            }

            for (int i = 0; i < 6; i++)
            {
                // Slot 0 is skipped here because the blank curve was already added above. Other
                // flagged slots become curves, and any unflagged slot, including slot 0, has its
                // column array dropped from the dataset.
                if (i > 0 && isPresent[i])
                {
                    var newCurve = new CalnoRen.Plottables.Curve(Measurement.DataSet.GetLastPotentialDataArray(), arrays[i + 1], Resources.CalcBlankSubtraction, true);
                    Measurement.AddCurve(newCurve);
                    newCurve.Title = ((MeasType)(i + 2)).ToString().Replace('_', ' ');
                    newCurve.MeasType = (MeasType)(i + 2);
                    newCurve.Finish(true);
                }
                else if (!isPresent[i])
                {
                    Measurement.DataSet.Remove(arrays[i + 1]);
                }
            }
        }

        /// <summary>
        /// Saves the current measurement to a stream. 
        /// </summary>
        /// <param name="fileStream">a stream.</param>
        /// <seealso cref="SessionFile">.pssession format</seealso> 
        /// <seealso cref="MeasurementFile">.psmeasurement format</seealso>
        [Obsolete("Use SessionFile instead")]
        public void Save(Stream fileStream)
        {
            int i;
            Plottables.Curve[] curves = new Plottables.Curve[6];

            foreach (var curve in Measurement.GetCurveArray())
            {
                // A curve goes in slot MeasType - 2, and only types from Blank to Standard_4 are
                // kept. A blank curve then overrides slot 0.
                if (curve.MeasType >= MeasType.Blank && curve.MeasType <= MeasType.Standard_4)
                    curves[(int)curve.MeasType - 2] = curve;
            }
            if (Measurement.BlankCurve != null)
            {
                curves[0] = Measurement.BlankCurve;
            }
            // Empty slots get zero-valued curves titled Missed_ plus the slot index, and the flag
            // loop below detects that title to write false for the slot.
            for (i = 0; i <= 5; i++)
            {
                if (curves[i] == null)
                {
                    curves[i] = CreateEmptyCurve();
                    curves[i].Title = "Missed_" + i.ToString();
                }
            }

            StreamWriter f = new StreamWriter(fileStream);
            f.WriteLine(Measurement.Method.Notes.Replace("\r", string.Empty));
            f.WriteLine(string.Empty);

            for (i = 0; i <= 5; i++)
            {
                bool temp = curves[i].Title.IndexOf("Missed_", StringComparison.OrdinalIgnoreCase) == -1;
                f.WriteLine(temp.ToString());
                f.WriteLine(temp.ToString());
            }

            // The point count and the row loop both use slot 1, whose X values form the potential
            // column; every other slot is read at the same row index.
            f.WriteLine(curves[1].NPoints.ToString());
            f.WriteLine(Measurement.nCurves.ToString());
            for (int n = 0; n < curves[1].NPoints; n++)
            {
                string mys = string.Empty;
                mys = mys + curves[1].GetXValue(n).ToString("e6", DataFile.NumberFormat);
                for (i = 0; i <= 5; i++)
                {
                    // The .NET "e6" format writes six decimals in exponential form, so 0.00125
                    // becomes 1.250000e-003 when the decimal separator is a period.
                    mys = mys + " " + curves[i].GetYValue(n).ToString("e6", DataFile.NumberFormat);
                }
                f.WriteLine(mys);
            }
            f.Flush();
        }

        /// <summary>
        /// The placeholder copies the X values of the measurement's first curve and pairs each with
        /// zero, so it has that curve's point count.
        /// </summary>
        private Plottables.Curve CreateEmptyCurve()
        {
            var c = new CalnoRen.Plottables.Curve(new DataArray("Total Potential", Measurement.Method.DefaultXUnit, Measurement.Method.DefaultXAxis), new DataArray("ECell", Measurement.Method.DefaultYUnit, Measurement.Method.DefaultYAxis), Resources.CalcBlankSubtraction, true);

            for (int i = 0; i < Measurement[0].NPoints; i++)
            {
                c.XAxisDataArray.Add(new GenericValue(Measurement[0].GetXValue(i)));
                c.YAxisDataArray.Add(new GenericValue(0.0));
            }

            return c;
        }
    }
}
