using CalnoRen.Calculations;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Analysis;

/// <summary>
/// Contains all levels for a given <see cref="CalnoRen.Plottables.Curve"/>.
/// </summary>
/// <seealso cref="IList{CalnoRen.Analysis.Level}" />
/// <seealso cref="Curve.Levels" />
/// <seealso cref="Level" />
public class CFALevelList : IList<Level>
{
    /// <summary>
    /// Each detection run replaces this list with a new one, so lists or enumerators taken earlier
    /// keep the old levels.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<Level> levels = new List<Level>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Curve curve;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LevelDetectReporter progress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int count;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool isReadOnly;

    #region Constructors

    internal CFALevelList()
    {

    }
    /// <summary>
    /// Initializes a new instance of the <see cref="CFALevelList"/> class.
    /// </summary>
    /// <param name="c">The <see cref="Curve"/>.</param>
    public CFALevelList(Curve c)
    {
        curve = c;
    }

    /// <summary>
    /// The given list is kept, not copied, so later changes to it show in this instance.
    /// </summary>
    internal CFALevelList(Curve c, List<Level> levels) : this(c)
    {
        this.levels = levels;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CFALevelList"/> class.
    /// </summary>
    /// <param name="jsonBags">The json string.</param>
    /// <param name="curve">The <see cref="Curve"/>.</param>
    public CFALevelList(JsonBag[] jsonBags, Curve curve) : this(curve)
    {
        foreach (JsonBag bag in jsonBags)
        {
            Level l = new Level(curve, bag);
            levels.Add(l);
        }
    }
    #endregion Constructors

    #region Methodss
    /// <summary>
    /// Converts to <see cref="CalnoRen.DataFiles.JsonSerializer"/>.
    /// </summary>
    /// <returns></returns>
    public JsonBag[] ToJsonBag()
    {
        Level prevLevel = null;
        List<JsonBag> levelBags = new List<JsonBag>();

        foreach (Level level in levels)
        {
            prevLevel = level;
            if (prevLevel != null)
            {
                levelBags.Add(prevLevel.ToJsonBag);
            }
        }
        return levelBags.ToArray();
    }

    /// <summary>
    /// Converts to <see cref="CalnoRen.DataFiles.JsonSerializer"/> Asyncronously.
    /// </summary>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
    /// <returns></returns>
    public Task<JsonBag[]> ToJsonBagAsync(CancellationToken cancellationToken) => Task.Run(ToJsonBag, cancellationToken);

    #endregion Methodss

    #region IList Implementation

    /// <summary>
    /// Determines the index of a specific item in the IList.
    /// </summary>
    /// <param name="item">The object to locate in the IList.</param>
    /// <returns>
    ///     The index of item if found in the list; otherwise -1.
    /// </returns>	
    public int IndexOf(Level item)
    {
        return levels.IndexOf(item);
    }

    /// <summary>
    /// Inserts an item to the IList at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which item should be inserted.</param>
    /// <param name="item">The object to insert into the IList.</param>	
    public void Insert(int index, Level item) { levels.Insert(index, item); }

    /// <summary>
    /// Removes the IList item at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the item to remove.</param>	
    public void RemoveAt(int index) { levels.RemoveAt(index); }

    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    /// <value>
    /// The element at the specified index.
    /// </value>
    /// <param name="i">The index.</param>
    /// <returns></returns>	
    public Level this[int i]
    {
        get { return levels[i]; }
        // Replacing by index is refused, but Insert, Add and RemoveAt still change the list.
        set { throw new System.NotSupportedException("Set Index is Not supported"); }
    }

    /// <summary>Gets the levels count.</summary>
    /// <value>The levels count.</value>
    public int nLevels => levels.Count;

    /// <summary>
    /// Gets the <see cref="CalnoRen.Plottables.Curve"/>.
    /// </summary>	
    public Curve Curve => curve;

    private void SetCurve(Curve c) { this.curve = c; }

    /// <summary>
    /// Finds the levels.
    /// </summary>
    /// <param name="pxmin">The PX minimum.</param>
    /// <param name="pymin">The py minimum.</param>
    /// <param name="levelDetectProgress">The level detect progress.</param>
    /// <returns></returns>
    public List<Level> FindLevels(double pxmin, double pymin, LevelDetectProgress levelDetectProgress)
    {
        progress = new LevelDetectReporter(levelDetectProgress);
        try
        {
            Task.Run(() => { levels = FindLevelsOverdrive(pxmin, pymin); progress?.ReportFinished(); }).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            progress?.ReportCancelled();
            return null;
        }
        return levels;
    }

    /// <summary>
    /// Finds the levels.
    /// </summary>
    /// <param name="pxmin">The PX minimum.</param>
    /// <param name="pymin">The py minimum.</param>
    /// <param name="levelDetectProgress">The level detect progress.</param>
    /// <returns></returns>    
    public async Task<List<Level>> FindLevelsAsync(double pxmin, double pymin, LevelDetectProgress levelDetectProgress = null)
    {
        // Without a progress argument, an earlier reporter, if any, is reused.
        if (levelDetectProgress != null)
            progress = new LevelDetectReporter(levelDetectProgress);
        try
        {
            return await Task.Run(() =>
            {
                levels = FindLevelsOverdrive(pxmin, pymin);
                progress?.ReportFinished();
                return levels;
            });
        }
        catch (OperationCanceledException)
        {
            progress?.ReportCancelled();
            // Cancellation yields an empty list, not null.
            return new List<Level>();
        }
    }

    /// <summary>
    /// Finds the levels asynchronously.
    /// </summary>
    /// <param name="curves">The curves.</param>
    /// <param name="levelDetectProgress">The level detect progress.</param>
    public void FindLevelsInCurves(Dictionary<Curve, double[]> curves, LevelDetectProgress levelDetectProgress)
    {
        // Value[0] is passed as pxmin and Value[1] as pymin. The method returns at once; the work
        // ends with ReportFinished or ReportCancelled on one reporter sized for all curves.
        this.progress = new LevelDetectReporter(levelDetectProgress, curves.Count);
        Task.Run(() =>
        {
            try
            {
                foreach (var kvp in curves)
                {
                    SetCurve(kvp.Key);
                    this.levels = FindLevelsOverdrive(kvp.Value[0], kvp.Value[1]);
                    // Each curve receives its own list, and the next pass assigns a new list to
                    // this.levels, so earlier results stay intact. After the loop this instance
                    // holds the last curve and its levels.
                    Curve.Levels = new CFALevelList(Curve, this.levels);
                }
                progress?.ReportFinished();
            }
            catch (OperationCanceledException)
            {
                progress?.ReportCancelled();
                return;
            }
        });
    }

    /// <summary>
    /// Returns an enumerator that iterates through the levels.
    /// </summary>
    public IEnumerator<Level> GetEnumerator()
    {
        return levels.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Adds a level to the list.
    /// </summary>
    /// <param name="item">The level.</param>
    public void Add(Level item) { levels.Add(item); }

    /// <summary>
    /// Removes all levels.
    /// </summary>
    public void Clear() { levels.Clear(); }

    /// <summary>
    /// Determines whether the list contains the level.
    /// </summary>
    /// <param name="item">The level.</param>
    public bool Contains(Level item)
    {
        return levels.Contains(item);
    }

    /// <summary>
    /// Copies the levels to an array.
    /// </summary>
    /// <param name="array">The destination array.</param>
    /// <param name="arrayIndex">The start index in the destination array.</param>
    public void CopyTo(Level[] array, int arrayIndex) { levels.CopyTo(array, arrayIndex); }

    bool ICollection<Level>.Remove(Level item)
    {
        return levels.Remove(item);
    }

    /// <summary>Gets the levels count.</summary>
    public int Count => levels.Count;

    /// <summary>Gets a value indicating whether the list is read only.</summary>
    public bool IsReadOnly => isReadOnly;

    /// <summary>
    /// Removes the level if it is in the list.
    /// </summary>
    /// <param name="level">The level.</param>
    public void Remove(Level level)
    {
        if (levels.Contains(level))
        {
            levels.Remove(level);
        }
    }

    /// <summary>
    /// Finds the levels.
    /// </summary>
    /// <param name="pxmin">The PX minimum.</param>
    /// <param name="pymin">The py minimum.</param>
    private void FindLevels(double pxmin, double pymin)
    {
        double th1, th2;

        int count = 0;
        int counter = 0;
        int Ld, Ldf = 0, Lf = 0, Rf = 0, start = 1, i, j, k;
        if (Curve.NPoints < 11)
        {
            return;
        }

        count = (int)Math.Abs(pxmin / (Curve.GetXValue(1) - Curve.GetXValue(0)));
        //Darr[] --> derivative of the signal
        double[] Darr = MathFunctions.CalculateDerivative(EnumDirection.Ascending, Curve.GetYValues(false), 0, Curve.NPoints - 1, 4);

        levels.Add(new Level(Curve, Ldf, Lf, Rf, 0));

        for (i = count; i < Curve.NPoints; i++)
        {
            if ((int)Curve.GetDirection(EnumAxes.Yaxis, i) * (Curve.GetYValue(i) - Curve.GetYValue(i - count)) > pymin)
            {
                counter++;
            }

            if (counter == count)
            { // likely an up-ramp
                Ld = i;
                th1 = 1e+30;
                Ldf = start;
                //to find the index of the minumum derivative
                for (j = start; j <= Ld && j < Darr.Length; j++)
                {
                    if (Darr[j] < th1) { th1 = Darr[j]; Ldf = j; }
                }
                //to find peak point
                k = Ldf;
                if (k < (count + 1)) { k = (count + 1); }
                th2 = -1e+30;
                for (j = k; j <= Ld + count && j < Darr.Length; j++)
                {
                    if (Darr[j] > th2) { th2 = Darr[j]; Rf = j; }
                }

                //    to find right end
                k = Rf;
                if (k < count + 1)
                {
                    k = count + 1;
                }
                counter = 0;
                for (j = k; j < Curve.NPoints && !(counter > 2); j++)
                {
                    if ((int)Curve.GetDirection(EnumAxes.Yaxis, j) * (Curve.GetYValue(j) - Curve.GetYValue(j - count)) < (pymin / 2))
                    {
                        counter++;
                    }
                }
                counter = 0;
                for (; j < Curve.NPoints && !(counter > 2); j++)
                {
                    if ((int)Curve.GetDirection(EnumAxes.Yaxis, j) * (Curve.GetYValue(j) - Curve.GetYValue(j - count)) > pymin)
                    {
                        counter++;
                    }
                }
                Ld = j;
                th1 = 1e+30;
                for (j = k; j < Ld && j < Darr.Length; j++)
                {
                    if (Darr[j] < th1) { th1 = Darr[j]; Lf = j; }
                }

                start = Lf;
                i = start;
                levels.Add(new Level(Curve, Ldf, Lf, Rf, 0));
                if (levels.Count > 100)
                {
                    break;
                }
            }
        }

        if (nLevels > 1)
            this[0].levelIndex = this[1].leftIndex;
    }

    /// <summary>
    /// Find levels
    /// </summary>
    /// <param name="PXmin"></param>
    /// <param name="PYmin"></param>
    private List<Level> FindLevelsOverdrive(double PXmin, double PYmin)
    {
        const int defaultLevelsCount = 0;
        List<Level> myOutput = new List<Level>(defaultLevelsCount);
        // An unfinished curve, or one without a valid hash, yields an empty list and no progress
        // messages.
        if (Curve.IsFinished == false || Curve.ValidHash == false) { return myOutput; }
        try
        {
            progress?.ReportMessage(Curve.Title);
            int myOriginalLevelsCount = Curve.NPoints;

            // yAxis_values holds the curve's X values and xAxis_values its Y values; the later
            // steps keep these names.
            double[] yAxis_values = Curve.GetXValues();
            double[] xAxis_values = Curve.GetYValues(false);

            // 1. the signal is smoothed by a moving average, its window depends on the number of points
            int movingAverageWindow = (int)System.Math.Ceiling((decimal)(myOriginalLevelsCount / 40));
            // Example windows: 1000 points give min(10, 25) = 10, 200 give 5, 80 give 3 and 30
            // give 1. With 20 or fewer the signal stays unsmoothed.
            int movingAverageWindowArray = myOriginalLevelsCount > 250 ? System.Math.Min(10, movingAverageWindow) : myOriginalLevelsCount > 100 ? 5 : myOriginalLevelsCount > 50 ? 3 : myOriginalLevelsCount > 20 ? 1 : 0;

            // With window 0 the raw array itself serves as the smoothed one.
            double[] xAxis_values_ma = movingAverageWindowArray > 0 ? MathFunctions.MovingAverage(xAxis_values, movingAverageWindowArray) : xAxis_values;

            //3. we generate histogram-like matrix for the data - this is then used for fast determination of where the data is
            SparseMatrix<int> dataMatrix;
            int[] histogramRaw;
            if (CreateHistogramedSignal(xAxis_values, xAxis_values_ma, ref PYmin, out histogramRaw, out dataMatrix, out var upsampleWindow))
            {
                progress?.ReportBinsInitialised();
                // 4. we find the levels from the histogram, merge and clean them
                myOutput = FindLevelsFromHistogramMatrix(yAxis_values, xAxis_values, xAxis_values_ma, upsampleWindow, histogramRaw, dataMatrix);
                myOutput = CleanLevels(myOutput, xAxis_values, xAxis_values_ma, PYmin, PXmin);
                // CleanLevels appends merged levels at the end, so sorting restores left-to-right
                // order.
                myOutput = myOutput.OrderBy(level => level.leftIndex).ToList();
            }
            xAxis_values = null;
            xAxis_values_ma = null;
            yAxis_values = null;
            dataMatrix = null;
            histogramRaw = null;
            progress?.ReportCurveProcessed(myOutput.Count);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception err)
        {
            // Any other exception ends this curve with an empty list reported through progress; the
            // result is never null.
            progress?.ReportError(err);
            myOutput.Clear();
        }
        return myOutput;
    }

    private bool CreateHistogramedSignal(double[] xAxis_values, double[] xAxis_values_ma, ref double PYmin, out int[] Histogram, out SparseMatrix<int> dataMatrix, out int upsampleWindow)
    {
        dataMatrix = null;
        Histogram = null;
        upsampleWindow = 0; // the size of the moving average window for the histogram
        double Xmin, Xrange, Xcounts, Xmax;

        //this is rough histogram, to figure out, where are the "levels" of the noise(at the beginning)
        Xmax = xAxis_values.Min();
        // Xmax holds the smallest value and Xmin the largest, so Xrange is the non-negative span
        // of the signal.
        Xmin = xAxis_values.Max();
        Xrange = Xmin - Xmax;
        // A constant signal has no steps. The out values stay null and zero, and the caller skips
        // detection.
        if (Xrange == 0)
            return false;

        //the binning for histogram is calculated subject to the maximum grad value
        double gradMax = MathFunctions.Gradient(1, xAxis_values_ma).Average() / 4;
        Xcounts = Xrange / 100;
        // basically, larger bins are more resistant against large gradient, and smaller bins are more resostant to noise
        double beta = 5;
        // Example: with PYmin 0 and Xrange 10, binWidth is 10 / 200 = 0.05; with PYmin 0.5 it is
        // 0.1.
        double binWidth = (PYmin == 0) ? Xrange / (beta * 40) : PYmin / beta;
        //we decide for the bin, which is a balance between noise and gradient
        double gp = gradMax > binWidth ? gradMax : Xcounts < binWidth ? Xcounts : binWidth;
        // gp is gradMax when that exceeds binWidth, otherwise the smaller of binWidth and a
        // hundredth of the range. For example, Xrange 10, binWidth 0.05 and gradMax 0.01 give gp
        // 0.05. upsampleWindow later becomes the moving-average window for the histogram.
        if (gp == gradMax)
        {
            upsampleWindow = 10;
        }
        else if (gp == PYmin)
        {
            upsampleWindow = 5;
        }
        else
        {
            upsampleWindow = 0;
        }
        // PYmin is passed back by ref and later serves as the merge height in CleanLevels. When it
        // is zero it becomes binWidth * 5, i.e. Xrange / 40 (0.25 for a range of 10). This must
        // follow the bin choice, which tests the original zero.
        PYmin = PYmin == 0 ? binWidth * 5 : PYmin;


        //we create bins from minimal value to the maximal with the window defined before
        //bins goes from underminimal(0.9*xrange) to overmaximum (1.1 * xrange)
        List<double> bins_list = new List<double>();
        // Edges run in steps of gp from 10% of the range below the minimum to 10% above the
        // maximum. For example, range 0..10 with gp 0.5 gives edges -1 to 11, 25 in all.
        double adjust = Xmax - 0.1 * Xrange;
        while (adjust <= Xmin + 0.1 * Xrange)
        {
            bins_list.Add(adjust);
            adjust = adjust + gp;
        }
        int binCounts = bins_list.Count;
        int xAxisValuesCounts = xAxis_values.Length;
        Histogram = new int[binCounts];
        dataMatrix = new SparseMatrix<int>(binCounts, xAxisValuesCounts);

        //NOTE: be careful, loop goes from 1
        for (int i = 1; i < binCounts; i++)
        {
            // Bin i is bounded by edges i - 1 and i, so index 0 of Histogram and row 0 of
            // dataMatrix stay empty. Peaks are counted on the smoothed values, but sample
            // membership uses the raw values.
            for (int j = 0; j < xAxisValuesCounts; j++)
            {
                if (xAxis_values_ma[j] >= bins_list[i - 1] && xAxis_values_ma[j] < bins_list[i])
                    Histogram[i]++;
                if (xAxis_values[j] >= bins_list[i - 1] && xAxis_values[j] < bins_list[i])
                    dataMatrix[i, j] = 1;
                progress?.ThrowIfCancelled();
            }
        }

        return true;
    }

    private double CalculateDistributionThreshold(double[] points, int nBubbles)
    {
        double threshold;
        // ratio is the tallest raw bin over the tallest smoothed bin, so 3 / ratio is three raw
        // counts on the smoothed scale.
        double ratio = nBubbles / points.Max();

        // 1. Calculate the gradient matrix
        double[] grad = MathFunctions.Gradient(1, points);

        // 2. Find the local maximums of the distribution
        List<double> localMaximums = new List<double>();
        // A local maximum is a change of the gradient from positive to negative. Flat-topped peaks
        // with a zero gradient are not counted.
        for (int d = 1; d < points.Length; d++)
        {
            if (grad[d - 1] > 0 && grad[d] < 0)
                localMaximums.Add(points[d]);
        }
        localMaximums = localMaximums.OrderByDescending(s => s).ToList();
        // Example: with more than five maxima, the top three 100, 50 and 20 give (700 + 150 + 40)
        // * 0.2 / 12 ≈ 14.8. With four or five maxima, the two largest are weighted 5:2; otherwise
        // the threshold is a fifth of the largest bin.
        if (localMaximums.Count() > 5)
            threshold = (localMaximums[0] * 7 + localMaximums[1] * 3 + localMaximums[2] * 2) * (0.2) / (12);
        else if (localMaximums.Count() > 3)
            threshold = (localMaximums[0] * 5 + localMaximums[1] * 2) * (0.2) / (7);
        else
            threshold = 0.2 * points.Max();
        // The floor keeps the threshold at or above three raw counts. For example, a smoothed
        // maximum of 40 and a raw maximum of 50 give 2.4.
        double globalThreshold = Math.Max(threshold, 3 / ratio);
        return globalThreshold;
    }

    private List<Level> FindLevelsFromHistogramMatrix(double[] y_values, double[] x_values, double[] x_values_ma, int windowsize, int[] Histogram, SparseMatrix<int> dataMatrix)
    {
        List<Level> myOutput = new List<Level>(); //the levels output
        double[] Y_hist;
        int maxHist;
        int leftLimitIndex = 0, rightLimitIndex = 0, i;
        double threshold;
        bool noMoreLevels = false;
        bool leftLimit = false;
        bool rightLimit = false;

        Y_hist = MathFunctions.MovingAverage(Histogram, windowsize); // gets moving average to calculate max of the histogram
        maxHist = Histogram.Max();
        threshold = CalculateDistributionThreshold(Y_hist, maxHist);
        // When FindLeftRight returns false, the loop repeats with the same peak and keeps the
        // limits. Each pass widens the unresolved side until both sides are fixed, and the limits
        // are reset only after a level is taken.
        while (Y_hist.Max() > threshold && !noMoreLevels)
        {
            MathFunctions.Max(Y_hist, out i);
            progress?.ThrowIfCancelled();
            //4 we get left and right limits of the peak
            if (FindLeftRight(Y_hist, i, ref leftLimit, ref rightLimit, ref leftLimitIndex, ref rightLimitIndex))
            {
                // Limits are offsets from the peak bin i: the left one is never above zero and the
                // right one never below it. Only the bins strictly between them contribute
                // samples.
                int[] concernedBubbles = FindConcernedBubbles(i, leftLimitIndex, rightLimitIndex, dataMatrix).ToArray();
                myOutput.AddRange(AddOneStep(concernedBubbles, y_values, x_values, x_values_ma));

                //5 we eliminate by now parts of matrix which were seen as steps:
                //the step starts at the beginning, so only the part right of it is kept
                if (i + leftLimitIndex == 0 && i + rightLimitIndex < Y_hist.Length - 1)
                {
                    // The bins from the left limit to the right limit are removed, and what lies
                    // on either side of them is kept.
                    int start = i + rightLimitIndex + 1;
                    int length = Y_hist.Length - (i + rightLimitIndex + 1);
                    // Every branch cuts the same bins from Y_hist and dataMatrix, so row r of the
                    // matrix keeps matching bin r of the histogram.
                    Y_hist = Shorten(Y_hist, start, length);
                    dataMatrix = Shorten(dataMatrix, start, length);
                }
                //in the opossite case, the step ends at the end, so only the part left of it is kept
                else if (i + leftLimitIndex > 0 && i + rightLimitIndex == Y_hist.Length - 1)
                {
                    int start = 0;
                    int end = i + leftLimitIndex;
                    Y_hist = Shorten(Y_hist, start, end);
                    dataMatrix = Shorten(dataMatrix, start, end);
                }
                else if (i + leftLimitIndex > 0 && i + rightLimitIndex < Y_hist.Length - 1)
                {
                    int firstStart = 0;
                    int firstEnd = i + leftLimitIndex - 1;
                    int secondStart = i + rightLimitIndex + 1;
                    int secondEnd = Y_hist.Length - (i + rightLimitIndex + 1);
                    Y_hist = Shorten(Y_hist, firstStart, firstEnd, secondStart, secondEnd);
                    dataMatrix = Shorten(dataMatrix, firstStart, firstEnd, secondStart, secondEnd);
                }
                // Limits spanning the whole histogram leave nothing to cut, so the search ends
                // here rather than finding the same peak again.
                if (i + leftLimitIndex == 0 && i + rightLimitIndex == Y_hist.Length - 1)
                    noMoreLevels = true;
                // The threshold is recomputed for the remaining bins, but it is still scaled by
                // maxHist, the tallest bin of the unsmoothed histogram before any cut.
                if (!noMoreLevels)
                    threshold = CalculateDistributionThreshold(Y_hist, maxHist);

                leftLimitIndex = 0;
                rightLimitIndex = 0;
                leftLimit = false;
                rightLimit = false;
                concernedBubbles = null;
            }
        }

        return myOutput;
    }

    private List<Level> CleanLevels(List<Level> levels, double[] y, double[] y_ma, double thresholdHeight, double thresholdLength)
    {
        List<Level> output = new List<Level>();
        List<Level> remList = new List<Level>(); // remList
        progress?.ReportMergingLevels();

        foreach (var level in levels)
        {
            // Levels whose smoothed signal varies by more than ten times thresholdHeight are
            // dropped first. For example, thresholdHeight 0.25 drops any level spanning more than
            // 2.5.
            int lenOfLevel = level.rightIndex - level.leftIndex + 1;
            double[] both = new double[lenOfLevel];
            System.Array.Copy(y_ma, level.leftIndex, both, 0, lenOfLevel);
            if ((System.Linq.Enumerable.Max(both) - System.Linq.Enumerable.Min(both)) > thresholdHeight * 10)
            {
                remList.Add(level);
            }
        }
        // This changes the caller's list in place, as do the later additions and removals.
        foreach (var level in remList)
        { levels.Remove(level); }


        //     still O(n^2)
        List<List<int>> levelsInNoiseTemporaryRanked = new List<List<int>>();
        int iter = 0;                    //iterator
        int lin;
        for (int ii = 0; ii < levels.Count; ii++)
        {
            for (int i = 0; i < levels.Count; i++)
            {
                //we skip comparing the same element to itself
                if (ii == i)
                {
                    if (iter > 100)
                    {
                        iter = 0;
                        progress?.ThrowIfCancelled();
                    }
                    continue;
                }
                bool isIn_iNTRbg = false;

                lin = 0;
                iter++;
                // Pairs already in one group are not tested again.
                foreach (List<int> iNTRb in levelsInNoiseTemporaryRanked)
                {
                    if (iNTRb.Contains(ii) && iNTRb.Contains(i))
                    {
                        isIn_iNTRbg = true;
                        break;
                    }
                    lin++;
                    if (lin > 100)
                    {
                        lin = 0;
                        progress?.ThrowIfCancelled();
                    }
                }

                //Checks if the levels have not already been combined to 1
                if (isIn_iNTRbg)
                    continue;

                // Sums of left and right indices compare the centres of the two levels, and the
                // one with the smaller centre counts as the left level. The pair overlaps when the
                // right level starts before the left one ends. Levels with equal centres skip this
                // test and go straight to the height test.
                progress?.ThrowIfCancelled();
                //Check if the levels overlap
                if (levels[ii].leftIndex + levels[ii].rightIndex < levels[i].leftIndex + levels[i].rightIndex)
                {
                    // ii is the left level here, so the test reduces to levels[i].leftIndex <
                    // levels[ii].rightIndex.
                    isIn_iNTRbg = levels[ii].leftIndex + levels[i].leftIndex < levels[ii].leftIndex + levels[ii].rightIndex;
                }
                else if (levels[ii].leftIndex + levels[ii].rightIndex > levels[i].leftIndex + levels[i].rightIndex)
                {
                    // ii is the right level here, so the test reduces to levels[ii].leftIndex <
                    // levels[i].rightIndex.
                    isIn_iNTRbg = levels[ii].leftIndex + levels[i].leftIndex < levels[i].leftIndex + levels[i].rightIndex;
                }
                //Proceed with comparing them using a different criterion
                if (!isIn_iNTRbg && thresholdHeight > 0)
                {
                    // Without overlap, two levels are still candidates when their mean heights
                    // differ by less than thresholdHeight. A zero threshold turns this test off.
                    isIn_iNTRbg = (System.Math.Abs(levels[ii].LevelY - levels[i].LevelY) < thresholdHeight);
                }

                if (!isIn_iNTRbg)
                    continue;

                lin = 0;
                int minIndex = Math.Min(levels[ii].leftIndex, levels[i].leftIndex);
                int maxIndex = Math.Max(levels[ii].rightIndex, levels[i].rightIndex);
                // Overlap or similar height only makes a pair a candidate. It is merged only if
                // the detrended smoothed signal stays within thresholdHeight at every point of the
                // whole span, from the leftmost start to the rightmost end, including any gap
                // between the two levels.
                double[] subY = MathFunctions.DetrendFast(Shorten(y_ma, minIndex, maxIndex - minIndex + 1));

                bool passed = true;
                for (int j = 0; j < subY.Length; j++)
                {
                    if (System.Math.Abs(subY[j]) > thresholdHeight)
                    {
                        passed = false;
                        break;
                    }
                    lin++;
                    if (lin > 100)
                    {
                        lin = 0;
                        progress?.ThrowIfCancelled();
                    }
                }

                if (!passed)
                    continue;

                //the pair joins a group which already holds one of the levels, otherwise it makes a new group
                bool newGroup = levelsInNoiseTemporaryRanked.Count == 0;
                // A passing pair joins the first group holding either level. When no group does,
                // checkedGroups ends equal to the group count and a new two-member group is made.
                int checkedGroups = 0;
                lin = 0;
                foreach (List<int> group in levelsInNoiseTemporaryRanked)
                {
                    if (group.Contains(ii))
                    {
                        group.Add(i);
                        newGroup = false;
                        break;
                    }
                    if (group.Contains(i))
                    {
                        group.Add(ii);
                        newGroup = false;
                        break;
                    }
                    checkedGroups++;
                    lin++;
                    if (lin > 100)
                    {
                        lin = 0;
                        progress?.ThrowIfCancelled();
                    }
                }
                if (!newGroup && checkedGroups == levelsInNoiseTemporaryRanked.Count)
                    newGroup = true;
                if (newGroup)
                    levelsInNoiseTemporaryRanked.Add(new List<int> { ii, i });
            }
        }

        List<Level> levelsToBeRemoved = new List<Level>();
        // Groups hold positions in levels, so merged levels are appended at the end and the
        // originals are removed only after all groups are done. Removing earlier would shift the
        // positions the groups refer to.
        foreach (List<int> remTwoLevels in levelsInNoiseTemporaryRanked)
        {
            if (!levelsToBeRemoved.Contains(levels[remTwoLevels[0]]))
                levelsToBeRemoved.Add(levels[remTwoLevels[0]]);

            int levmin = levels[remTwoLevels[0]].leftIndex;
            int levmax = levels[remTwoLevels[0]].rightIndex;

            //O(n)
            for (int n = 1; n < remTwoLevels.Count; n++)
            {
                Level combined = levels[remTwoLevels[n]];
                if (!levelsToBeRemoved.Contains(combined))
                    levelsToBeRemoved.Add(combined);

                //we find min and max from left from one level and right from the other all inside these levels
                levmin = levmin > combined.leftIndex ? combined.leftIndex : levmin;
                levmax = levmax < combined.rightIndex ? combined.rightIndex : levmax;
            }

            // Example: spans 100..130 and 120..151 give levmin 100, levmax 151 and middle 125. The
            // height is the mean of the 52 raw values y[100]..y[151].
            int midPoint = (int)((levmin + levmax) / 2);
            double height = new double();
            for (int lii = levmin; lii <= levmax; lii++)
            {
                height += y[lii];
            }
            float normalizedHeight = (float)(height / ((levmax - levmin) + 1));

            //we create the new level which is the middle of combined levels
            levels.Add(new Level(curve, levmin, midPoint, levmax, normalizedHeight));
        }
        // O(n^2)
        foreach (Level removedAfterCombined in levelsToBeRemoved)
            levels.Remove(removedAfterCombined);


        //LENGTH CLEAN - we remove everything under threshold
        foreach (var level in levels)
        {
            // Length is measured in X units; a thresholdLength of 0 keeps every level.
            if (thresholdLength == 0 || level.RightX - level.LeftX >= thresholdLength)
                output.Add(level);
        }

        return output;
    }
    #endregion

    #region Helper Functions

    private SparseMatrix<int> Shorten(SparseMatrix<int> matrix, int start, int count)
    {
        SparseMatrix<int> output = matrix.SubMatrix(start, count, 0, matrix.NColumns) as SparseMatrix<int>;

        return output;
    }
    /// <summary>
    /// Each range takes whole rows with every column, and the second range is stacked below the
    /// first.
    /// </summary>
    private SparseMatrix<int> Shorten(SparseMatrix<int> matrix, int start, int lenght, int start1, int length1)
    {
        SparseMatrix<int> first = matrix.SubMatrix(start, lenght, 0, matrix.NColumns) as SparseMatrix<int>;
        SparseMatrix<int> second = matrix.SubMatrix(start1, length1, 0, matrix.NColumns) as SparseMatrix<int>;
        SparseMatrix<int> appended = first.AppendToBottom(second) as SparseMatrix<int>;
        return appended;
    }

    private double[] Shorten(double[] array, int start, int count)
    {
        double[] output = new double[count];
        Array.Copy(array, start, output, 0, count);
        return output;
    }

    private int[] Shorten(int[] array, int start, int count)
    {
        int[] output = new int[count];
        Array.Copy(array, start, output, 0, count);
        return output;
    }
    private double[] Shorten(double[] d, int start, int count, int start1, int length1)
    {
        double[] output = new double[count + length1];
        Array.Copy(d, start, output, 0, count);
        Array.Copy(d, start1, output, count, length1);
        return output;
    }

    private List<int> FindConcernedBubbles(int pmax, int leftLimitIndex, int rightLimitIndex, SparseMatrix<int> dataMatrix)
    {
        List<int> output = new List<int>();//the points of the signal which lie inside the limits

        for (int i = pmax + leftLimitIndex + 1; i <= pmax + rightLimitIndex - 1; i++)
        {
            // dataMatrix is read in compressed-row form. RowPointers[i] to RowPointers[i + 1]
            // bound the stored entries of bin row i, and ColumnIndices gives their sample indices.
            for (int jj = dataMatrix.RowPointers[i]; jj < dataMatrix.RowPointers[i + 1]; jj++)
            {
                output.Add(dataMatrix.ColumnIndices[jj]);
            }
        }
        // Sorting puts the sample indices in time order. Samples from one value band can come from
        // several separate stretches, which AddOneStep splits apart.
        output.Sort();
        return output;
    }

    private List<Level> AddOneStep(int[] valueAddresses, double[] y_values, double[] x_values, double[] x_values_ma)
    {
        List<Level> output = new List<Level>();
        // Fewer than two addresses give no level; this ends the recursion on small pieces.
        if (valueAddresses.Length < 2)
        {
            return output;
        }

        progress?.ThrowIfCancelled();

        // The squared gradient of the sorted indices is large where consecutive indices jump, that
        // is, at a time gap between two runs of samples in the same value band.
        double[] XsignalSquared = MathFunctions.Pow(MathFunctions.Gradient(1, valueAddresses), 2);
        double signalStandardDeviation = MathFunctions.SD(valueAddresses);

        int peaksCounts = valueAddresses.Count();
        double max = MathFunctions.Max(XsignalSquared, out int maximal);

        // A jump above half the index SD splits the addresses there, and each side is searched
        // again. The check against the average excludes the case where all jumps are equal.
        if (max > signalStandardDeviation / 2 && XsignalSquared.Average() != max)
        {
            //if the peak is extreme we cannot use the middle
            //go to left (point)
            int i;
            // The walk stops at the first position at or below the threshold. Addresses before it
            // go left, and the rest, from that position on, go right.
            for (i = maximal; i > 0 && XsignalSquared[i] > signalStandardDeviation / 2; i--) { }

            output.AddRange(AddOneStep(Shorten(valueAddresses, 0, i), y_values, x_values, x_values_ma));

            //go the point (point) to right
            for (i = maximal; i < peaksCounts - 1 && XsignalSquared[i] > signalStandardDeviation / 2; i++) { }

            output.AddRange(AddOneStep(Shorten(valueAddresses, i, peaksCounts - i), y_values, x_values, x_values_ma));
        }
        else
        {
            // As in FindLevelsOverdrive, y_values holds X positions and x_values holds signal
            // values.
            double[] selectedYValues = MathFunctions.GetSpecifiedIndices(y_values, valueAddresses);
            double[] selectedXValues = MathFunctions.GetSpecifiedIndices(x_values, valueAddresses);

            double[] gradY = MathFunctions.Gradient(1.0, selectedYValues);
            // The X gradient is scaled so its maximum is 3, and the detrended signal so its
            // maximum is 1, before the two are added.
            double[] gradYNorm = MathFunctions.MultiplyDataArray(gradY, (float)(3 / gradY.Max()));

            double[] detrendedX = MathFunctions.Detrend(selectedXValues);
            double[] detrendedXNorm = MathFunctions.MultiplyDataArray(detrendedX, (float)(1 / detrendedX.Max()));

            double[] grad = MathFunctions.Add(gradYNorm, detrendedXNorm);

            // Example window lengths: 1000 addresses give 10, 200 give 3, 60 give 2 and 20 give 1.
            // With 10 or fewer there is no smoothing.
            int windowLength = peaksCounts > 500 ? peaksCounts / 100 : peaksCounts > 100 ? 3 : peaksCounts > 50 ? 2 : peaksCounts > 10 ? 1 : 0;
            double[] gradSmooth = windowLength > 0 ? MathFunctions.MovingAverage(grad, windowLength) : grad;

            //abs(gradSmooth - mean( gradSmooth));
            double[] gradFlatness = MathFunctions.Abs(MathFunctions.Add(gradSmooth, -gradSmooth.Average()));
            double gradSD = MathFunctions.SD(gradSmooth);

            // A single deviation above twice the SD marks a break. It is handled like a time gap:
            // split around it and search both sides again.
            double s = MathFunctions.Max(gradFlatness, out maximal);

            // we do binary division if we found this obvious candidate
            if (s > gradSD * 2)
            {
                int i;
                for (i = maximal; i > 0 && gradFlatness[i] > gradSD * 2; i--) { }
                output.AddRange(AddOneStep(Shorten(valueAddresses, 0, i), y_values, x_values, x_values_ma));

                for (i = maximal; i < peaksCounts - 1 && gradFlatness[i] > gradSD * 2; i++) { }
                output.AddRange(AddOneStep(Shorten(valueAddresses, i, peaksCounts - i), y_values, x_values, x_values_ma));
            }
            else //if we don't have anything strong, we enforce breaking to sub-pieces
            {
                //this enforces several partitions to analyze:
                //if signal is larger than 50, we go for 10 cutting pieces, for smaller, we just binary split
                int pieces = peaksCounts > 50 ? 10 : peaksCounts > 20 ? 4 : 2;

                // Example: 57 addresses give 10 pieces of width 5, and the last 7 addresses belong
                // to no piece.
                int pieceWidth = (int)(Math.Floor((peaksCounts / (double)pieces)));

                //for each of this wide, we calculate standard deviation and save the number of this piece
                List<double> gradsdWidth = new List<double>();//save errors (SDs)
                List<int> numOfPieces = new List<int>(); // save sequential numbers of pieces (very small ones, since pieces = max 10)
                for (int i = 0; i < pieces; i++)
                {
                    gradsdWidth.Add(MathFunctions.SD(i * pieceWidth, pieceWidth, gradFlatness));
                    numOfPieces.Add(i);
                }

                //we find the biggest standard deviation of the pieces
                double maxSD = gradsdWidth.Max();

                //we find the piece with the biggest standard deviation
                MathFunctions.Max(gradsdWidth.ToArray(), out int biggestsdIndex);

                // now we find those pieces which are lower in SD than 10% of the maxSD (i.e. flat candidates)
                List<Pair<double, int>> possibleFlats = gradsdWidth
                    .Select((SDWidth, index) => new Pair<double, int>(SDWidth, index))
                    .Where(SDWidth => SDWidth.GetFirst() < maxSD / 10)
                    .ToList();


                //we remove the piece with the biggest standard deviation
                if (possibleFlats.Count > 0)
                {
                    numOfPieces.Remove(biggestsdIndex);
                }

                // Flat candidates are pieces with an SD below a tenth of the largest. Each pass
                // drops the noisiest remaining candidate from numOfPieces and keeps only
                // candidates under a tenth of its SD, so at most one candidate survives.
                while (possibleFlats.Count >= 2)
                {
                    Pair<double, int> peaksMax = MathFunctions.MaxBy(possibleFlats, SDWidth => SDWidth.GetFirst()); //newmax
                    possibleFlats.Remove(peaksMax);
                    numOfPieces.Remove(peaksMax.GetSecond());
                    //we keep only the pieces which are much flatter than the removed one
                    possibleFlats = possibleFlats.Where(SDWidth => SDWidth.GetFirst() < peaksMax.GetFirst() / 10).ToList();
                }

                //we force average and standard deviation as a threshold for analyzed gradient (we cut gradient off by 3* SD to get only level)
                List<double> newGraadSD = gradFlatness.ToList().GetRange(numOfPieces.First() * pieceWidth, (numOfPieces.Last() - numOfPieces.First() + 1) * pieceWidth);
                // The window for this threshold runs from the first to the last remaining piece
                // number, including any dropped pieces that lie between them.
                double sdTreshold = newGraadSD.Average() + 3 * MathFunctions.SD(newGraadSD.ToArray());

                //we take first 40% of signal as left points and last 40% as right points
                int minIndex = (int)Math.Floor(peaksCounts * 0.4);
                int maxIndex = (int)Math.Ceiling(peaksCounts * 0.6);

                List<Pair<double, int>> minGrads = gradFlatness.Select((graadSD, index) => new Pair<double, int>(graadSD, index))
                    .Where(graad => graad.GetSecond() <= minIndex && graad.GetFirst() > sdTreshold)
                    .ToList();

                List<Pair<double, int>> maxGrads = gradFlatness.Select((graadSD, index) => new Pair<double, int>(graadSD, index))
                    .Where(graad => graad.GetSecond() >= maxIndex && graad.GetFirst() > sdTreshold)
                    .ToList();

                int minStdSDIndex = minGrads.Count == 0 ? 0 : MathFunctions.MaxBy(minGrads, graad => graad.GetSecond()).GetSecond();
                int maxStdSDIndex = maxGrads.Count == 0 ? peaksCounts - 1 : MathFunctions.MinBy(maxGrads, graad => graad.GetSecond()).GetSecond();

                int middlePos = (minStdSDIndex + maxStdSDIndex) / 2;

                // Positions are mapped back to sample indices. The height averages every signal
                // value from left to right inclusive, even samples outside this value band.
                int left = valueAddresses[minStdSDIndex];
                int middle = valueAddresses[middlePos];
                int right = valueAddresses[maxStdSDIndex];

                double height = 0;
                for (int p = left; p <= right; p++)
                {
                    height += x_values[p];
                }

                float normalizedHeight = (float)(height / ((right - left) + 1));
                output.Add(new Level(curve, left, middle, right, normalizedHeight));

                progress?.ReportPossibleLevel();
            }
        }

        return output;
    }

    private void FindLeft(double[] y_values, int max_index, ref bool leftLimit, ref int leftLimitIndex, int rightLimitIndex)
    {
        bool testLeft = false;
        int endpoint = -1;
        // The left limit never moves to bin 0 or beyond. Reaching that point, or a stop from
        // LeftShortener, fixes the side.
        LeftShortener(y_values, max_index, leftLimitIndex, rightLimitIndex, out testLeft, out endpoint);

        //Shortens left
        if ((max_index + leftLimitIndex + endpoint) > 0 && testLeft == false)
        { leftLimitIndex = leftLimitIndex + endpoint; }
        else
        {
            if ((max_index + leftLimitIndex + endpoint) > 0)
            { leftLimitIndex = leftLimitIndex + endpoint; }
            leftLimit = true;
        }
    }

    private void FindRight(double[] y_values, int max_index, ref bool rightLimit, ref int rightLimitIndex, int leftLimitIndex)
    {
        bool testLeft = false;
        int endpoint = 1;
        RightShortener(y_values, max_index, rightLimitIndex, leftLimitIndex, out testLeft, out endpoint);

        // This mirrors FindLeft: the right limit stays before the last bin.
        if ((max_index + rightLimitIndex + endpoint) < y_values.Length - 1 && testLeft == false)
        { rightLimitIndex = rightLimitIndex + endpoint; }
        else
        {
            if ((max_index + rightLimitIndex + endpoint) < (y_values).Length - 1)
            { rightLimitIndex = rightLimitIndex + endpoint; }
            rightLimit = true;
        }
    }

    private void LeftShortener(double[] Y_hist, int max_ind, int leftLimitIndex, int rightLimitIndex, out bool noLimit, out int endpoint)
    {
        noLimit = false;
        //Performs test
        endpoint = -1;
        // On a descending slope, or beside a taller bin, the side moves one bin outward. It stops
        // when the next bin lies before the start, or when the slope turns upward while the
        // current bin is below 10% of the peak (for example, peak 100 and current 8 rising to 9).
        if (Y_hist[max_ind] < Y_hist[max_ind + leftLimitIndex] ||
            (max_ind + leftLimitIndex + endpoint >= 0 && Y_hist[max_ind + leftLimitIndex] > Y_hist[max_ind + leftLimitIndex + endpoint]))
        {
            //If conditions are not satisfied the shortener is not flagged and endpoint is left as -1
        }
        else if ((max_ind + leftLimitIndex + endpoint) < 0 ||
            (Y_hist[max_ind + leftLimitIndex] <= Y_hist[max_ind + leftLimitIndex + endpoint] && (Y_hist[max_ind] * 0.1) > Y_hist[max_ind + leftLimitIndex]))
        {
            //If the index is outside of the signal or if the gradient conditions are not satisfied then the shortener is flagged for termination
            noLimit = true;
        }
        else
        {
            //if the distance between segmentation limits is greater than 3 AND
            //new local max is equal to or greater than shouldbe max
            if ((rightLimitIndex - leftLimitIndex) > 3 &&
                Y_hist[max_ind + leftLimitIndex] <= Y_hist[max_ind + leftLimitIndex + endpoint])
            {
                //Continue moving until first segmentation limit extremum or less than 1
                while (max_ind + leftLimitIndex + endpoint > 1 &&
                    Y_hist[max_ind + leftLimitIndex] <= Y_hist[max_ind + leftLimitIndex + endpoint])
                { endpoint = endpoint - 1; }

                // On a rise above 10% of the peak, with limits more than 3 bins apart, endpoint
                // jumps over the rise to the first lower bin. The side ends if that bin is under
                // 10% of the peak and the jump exceeds 5% of the span.
                int dist = Math.Abs(leftLimitIndex) + Math.Abs(rightLimitIndex);
                if ((Y_hist[max_ind] * 0.1) > Y_hist[max_ind + leftLimitIndex + endpoint] && Math.Abs(endpoint) > 0.05 * dist)
                { noLimit = true; }
            }
        }
    }

    private void RightShortener(double[] Y_hist, int max_ind, int rightLimitIndex, int leftLimitIndex, out bool isRightLimit, out int endpoint)
    {
        isRightLimit = false;
        //go as left shortener to right, see comments above
        endpoint = 1;
        // These are the same tests as LeftShortener, moving right.
        if (Y_hist[max_ind] < Y_hist[max_ind + rightLimitIndex] ||
            (max_ind + rightLimitIndex + endpoint <= Y_hist.Length - 1 && Y_hist[max_ind + rightLimitIndex] > Y_hist[max_ind + rightLimitIndex + endpoint]))
        {

        }
        else if ((max_ind + rightLimitIndex + endpoint) >= Y_hist.Length ||
            (Y_hist[max_ind + rightLimitIndex] <= Y_hist[max_ind + rightLimitIndex + endpoint] && (Y_hist[max_ind] * 0.1) > Y_hist[max_ind + rightLimitIndex]))
        {
            isRightLimit = true;
        }
        else
        {
            if ((rightLimitIndex - leftLimitIndex) > 3 && Y_hist[max_ind + rightLimitIndex] <= Y_hist[max_ind + rightLimitIndex + endpoint])
            {
                while (max_ind + rightLimitIndex + endpoint < Y_hist.Length - 2 && Y_hist[max_ind + rightLimitIndex] <= Y_hist[max_ind + rightLimitIndex + endpoint])
                { endpoint = endpoint + 1; }

                int dist = Math.Abs(leftLimitIndex) + Math.Abs(rightLimitIndex);
                if ((Y_hist[max_ind] * 0.1) > Y_hist[max_ind + rightLimitIndex + endpoint] && Math.Abs(endpoint) > 0.05 * dist)
                { isRightLimit = true; }
            }
        }
    }

    private bool FindLeftRight(double[] Y_hist, int max_ind, ref bool leftLimit, ref bool rightLimit, ref int leftLimitIndex, ref int rightLimitIndex)
    {
        // Each call advances only the sides not yet fixed and returns true once both are fixed.
        if (leftLimit == false)
        {
            FindLeft(Y_hist, max_ind, ref leftLimit, ref leftLimitIndex, rightLimitIndex);
        }

        if (rightLimit == false)
        {
            FindRight(Y_hist, max_ind, ref rightLimit, ref rightLimitIndex, leftLimitIndex);
        }

        return leftLimit && rightLimit;
    }

    #endregion
}
