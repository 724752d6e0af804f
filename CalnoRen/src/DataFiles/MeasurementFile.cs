/*
 * Keeps a Measurement and moves its curves to and from space-separated text. LoadCommonCurves
 * reads captions for titles and mux channels, then reads x/y column pairs from every remaining
 * line. Curves that got points go into the Measurement's DataSet, and curves already on the
 * Measurement are cleared first. SaveCurves writes a header of notes, a blank line, "Curves" and a
 * caption line. SaveCommonCurves then writes one row per point of the first curve: that curve's x
 * value followed by each curve's y value.
 */
namespace CalnoRen.DataFiles
{
    using CalnoRen.Data;
    using CalnoRen.Plottables;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using CalnoRen.Techniques;

    public abstract class MeasurementFile : DataFile
    {
        /// <summary>
        /// Initializes a new instance of the measurement.
        /// </summary>
        public MeasurementFile()
        {
            // Finish runs on the emptied data set so that a file with no curves still leaves a
            // finished DataSet.
            Measurement = new Measurement();
            // Make sure there are no measurements.
            Measurement.DataSet.Clear();
            // needed for empty measurementfiles.
            Measurement.DataSet.Finish();
        }

        /// <summary>
        /// Initializes a new instance of the measurement.
        /// </summary>
        /// <param name="mm">Measurement </param>
        public MeasurementFile(Measurement mm)
        {
            // The passed Measurement is stored as given; since the field is readonly, a
            // constructor is the only place it can be assigned.
            Measurement = mm;
        }

        /// <summary>
        /// Contains all measurement data in the provided file
        /// </summary>
        public readonly Measurement Measurement;

        protected void LoadCommonCurves(string[] captions, StreamReader file, int nCurves, List<string> curveTitles = null)
        {
            // Reading starts at the reader's current position, so the caller must already have
            // consumed any header lines.
            int i;
            // Declared outside the caption loop, so a caption without a "|title" part reuses the
            // previous caption's title.
            string title = string.Empty;
            var line = file.ReadLine();
            Measurement.ClearCurves();
            // Without a Method on the Measurement, a LinearSweep supplies the default axis names
            // and units.
            var method = Measurement.Method ?? new LinearSweep();
            var xaxes = new DataArray[nCurves];
            var yaxes = new DataArray[nCurves];
            var MuxChannels = new int[nCurves];

            for (i = 0; i < nCurves; i++)
            {
                var MuxChannel = i;
                if (captions.Length > i)
                {
                    // A caption is "channel|title": "3|a/b" gives mux channel 3 and title "a\b".
                    // If the channel text fails to parse, TryParse sets MuxChannel to 0.
                    string[] caps = captions[i].Split(new char[] { '|' });
                    title = caps.Length > 1 ? caps[1].Replace("/", "\\") : title;
                    int.TryParse(caps[0], out MuxChannel);
                }
                xaxes[i] = new DataArray(string.Empty, method.DefaultXUnit, method.DefaultXAxis);
                yaxes[i] = new DataArray(title, method.DefaultYUnit, method.DefaultYAxis);
                MuxChannels[i] = MuxChannel;
            }
            while (line != null)
            {
                // Curve i uses columns 2i (x) and 2i+1 (y), so every line needs at least 2*nCurves
                // columns. A pair whose x text equals float.NaN's text is skipped, which lets
                // shorter curves pad with NaN.
                string[] columns = line.Split(' ');
                for (i = 0; i < nCurves; i++)
                    if (columns[i * 2] != float.NaN.ToString())
                    {
                        xaxes[i].Add(new GenericValue(ToSingle(columns[i * 2])));
                        yaxes[i].Add(new GenericValue(ToSingle(columns[i * 2 + 1])));
                    }
                line = file.ReadLine();
            }
            // Curves with no points are dropped, so fewer than nCurves curves may be added, while
            // curveTitles is still indexed by the original position i.
            for (i = 0; i < nCurves; i++)
            {
                if (xaxes[i].Count > 0)
                {
                    Curve cc;
                    if (curveTitles != null && i < curveTitles.Count)
                        cc = new Curve(xaxes[i], yaxes[i], curveTitles[i]);
                    else
                        cc = new Curve(xaxes[i], yaxes[i]);
                    // The mux channel is only assigned when the method has no extra values or
                    // includes PolyStatWE; otherwise the curve keeps its own default.
                    if (method.ExtraValueMsk == ExtraValueMask.None || (method.ExtraValueMsk & ExtraValueMask.PolyStatWE) == ExtraValueMask.PolyStatWE)
                        cc.MuxChannel = MuxChannels[i];
                    cc.Finish();
                    Measurement.DataSet.AddDataArray(xaxes[i]);
                    Measurement.DataSet.AddDataArray(yaxes[i]);
                    Measurement.AddCurve(cc);
                }
            }
        }

        /// <summary>
        /// Gives callers inside the assembly access to the protected loader.
        /// </summary>
        internal void LoadCurvesFrom(string[] captions, StreamReader file, int nCurves, List<string> curveTitles) => LoadCommonCurves(captions, file, nCurves, curveTitles);

        protected void SaveCurves(Stream fileStream)
        {
            int i;
            // The last constructor argument leaves fileStream open, so disposing the writer
            // flushes it without closing the caller's stream.
            using(StreamWriter file = new StreamWriter(fileStream, DefaultEncoding, 4096, true))
            {
                // Notes are joined onto one line so they take exactly one header line.
                file.WriteLine(Measurement.Method.Notes.Replace(Environment.NewLine, string.Empty));
                file.WriteLine(string.Empty);
                file.WriteLine("Curves");
                string caption = "Caption";
                // Gives "Caption|t1|t2" for two curves, with titles only and no channel numbers.
                for (i = 0; i < Measurement.nCurves; i++)
                    caption += "|" + Measurement[i].Title;
                file.WriteLine(caption);
                SaveCommonCurves(file);
            }
        }

        protected void SaveCommonCurves(StreamWriter file)
        {
            double x;
            // The row count and the x column come from the first curve. A curve with fewer
            // points writes NaN in the rows it lacks.
            for (int i = 0; i < Measurement[0].NPoints; i++)
            {
                string l = string.Empty;
                x = Measurement[0].GetXValue(i);
                // The positive format section starts with a space, so 1.5 becomes " 1.50000000E00"
                // and -0.25 becomes "-2.50000000E-01".
                l = l + x.ToString(" 0.00000000E00;-0.00000000E00", NumberFormat);
                for (int j = 0; j < Measurement.nCurves; j++)
                {
                    x = i < Measurement[j].NPoints ? Measurement[j].GetYValue(i) : double.NaN;
                    l = l + " " + x.ToString(" 0.00000000E00;-0.00000000E00", NumberFormat);
                }
                file.WriteLine(l);
            }
        }
    }
}
