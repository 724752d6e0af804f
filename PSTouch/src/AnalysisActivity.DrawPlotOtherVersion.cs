/*
 * Redraws a calibration chart on the canvas held by a PlotGenerator: axes, the calibration curve's
 * points, its fitted straight line, and an L-shaped guide for each sample running from its current
 * on the Y axis to its concentration on the X axis. DrawPlot works through fields shared with the
 * rest of AnalysisActivity: the current curve and mode, the four calPlotmodel extents, and the
 * Curves list of samples. It rebuilds the extents, applies the autoscale mode, draws the chart,
 * and in calibration mode appends a new sample read from AnalysisResults before redrawing or
 * overlaying it. UIAdapter is set busy at the start and cleared on every exit.
 */
using System;
using System.Drawing;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Analysis.Application.EIS;
using CalnoRen.Analysis.Application.LSV;
using CalnoRen.Analysis.Application.SWV;
using CalnoRen.Analysis.BatchAlgorithm;
using CalnoRen.Core;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapter;
using CalnoRen.Reporting;
using CalnoRen.Windows;
using Application = Android.App.Application;
using Button = Android.Widget.Button;
using Exception = System.Exception;
using Math = System.Math;

namespace com.calnoren.pstouch
{
    public partial class AnalysisActivity : Activity
    {
        /// <summary>
        /// Rebuilds the chart for the analyte at iAnalyte. It takes its curve from
        /// AnalysisResults.CC and rewrites the c of every entry in Curves. It needs Curves to hold
        /// data items, because each loop casts its entries to data. isCalibration chooses where the
        /// fitted line starts and whether a new sample is appended. It also sets
        /// calPlotIsStandardAddition to its negation, and that value is kept for the next call.
        /// </summary>
        private void DrawPlot(PlotGenerator plotGenerator, bool isCalibration)
        {
            // Busy is set before any drawing starts; both return paths below call SetNotBusy.
            plotGenerator.UIAdapter.SetBusy();
            plotGenerator.UIAdapter.ClearCanvas();
            // While calPlotmodelAutoScalingDefaults is true the extents hold no data yet, so the
            // next extent update resets them to sentinels before it widens them.
            calPlotmodelAutoScalingDefaults = true;
            // This block runs on the curve and the standard-addition flag left by the previous
            // call, before either is replaced below.
            if (calPlotModelCalibrationCurve != null)
            {
                float num = 0.0f;
                // In standard-addition mode the X range starts at the line's X intercept,
                // -Offset/Slope: with Offset 2 and Slope 4 that is -0.5.
                if (calPlotIsStandardAddition)
                    num = -1f * System.Convert.ToSingle(calPlotModelCalibrationCurve.Offset / calPlotModelCalibrationCurve.Slope);
                // The start is clamped to at most zero so the X range always takes in the origin:
                // Offset -2 with Slope 4 gives 0.5, which becomes 0.
                if ((double)num > 0.0)
                    num = 0.0f;
                if (calPlotmodelAutoScalingDefaults)
                {
                    // The max fields start at double.MinValue and the min fields at
                    // double.MaxValue, so the first Math.Max or Math.Min replaces them with a real
                    // value.
                    calPlotmodelmaxx = double.MinValue;
                    calPlotmodelminx = double.MaxValue;
                    calPlotmodelmaxy = double.MinValue;
                    calPlotmodelminy = double.MaxValue;
                }
                calPlotmodelmaxx = Math.Max(calPlotModelCalibrationCurve.MaxX, calPlotmodelmaxx);
                // Against the double.MaxValue sentinel, Math.Min leaves minx equal to the clamped
                // intercept.
                calPlotmodelminx = Math.Min((double)num, calPlotmodelminx);
                calPlotmodelmaxy = Math.Max(calPlotModelCalibrationCurve.MaxY, calPlotmodelmaxy);
                // The Y range is anchored at zero: against the sentinel, miny becomes 0.
                calPlotmodelminy = Math.Min(0.0, calPlotmodelminy);
                calPlotmodelAutoScalingDefaults = false;
                foreach (data curf in Curves)
                {
                    // Each sample's concentration is recomputed from its current i with the
                    // curve's CalculateConcentration, overwriting any earlier c.
                    curf.c = calPlotModelCalibrationCurve.CalculateConcentration(curf.i);
                    if (!calPlotIsStandardAddition)
                        curf.c = Math.Max(curf.c, 0.0f);
                    // The flag was cleared just before this loop, so this reset does not run here,
                    // and each sample only widens the extents built from the curve.
                    if (calPlotmodelAutoScalingDefaults)
                    {
                        calPlotmodelmaxx = double.MinValue;
                        calPlotmodelminx = double.MaxValue;
                        calPlotmodelmaxy = double.MinValue;
                        calPlotmodelminy = double.MaxValue;
                    }
                    calPlotmodelmaxx = Math.Max((double)curf.c, calPlotmodelmaxx);
                    calPlotmodelminx = Math.Min((double)curf.c, calPlotmodelminx);
                    calPlotmodelmaxy = Math.Max((double)curf.i, calPlotmodelmaxy);
                    calPlotmodelminy = Math.Min((double)curf.i, calPlotmodelminy);
                    calPlotmodelAutoScalingDefaults = false;
                }
            }
            // The mode is updated before the new curve is read, so the extent pass below and the
            // fitted-line start use the mode of this call.
            calPlotIsStandardAddition = !isCalibration;
            // The curve for the current analyte may be null; in that case the axes are set to null
            // and nothing is drawn below.
            calPlotModelCalibrationCurve = AnalysisResults.CC[iAnalyte];
            if (calPlotModelCalibrationCurve != null)
            {
                float num = 0.0f;
                // For standard addition the X axis is built starting at the X intercept without
                // the clamp to zero used in the extent passes, so a positive intercept starts it
                // right of zero until autoscaling below changes it.
                if (!isCalibration)
                    num = -1f * System.Convert.ToSingle(calPlotModelCalibrationCurve.Offset / calPlotModelCalibrationCurve.Slope);
                // The X axis runs from num to the curve's MaxX, and the Y axis from the curve's
                // MinY to its MaxY, both in the curve's own units.
                plotGenerator.XAxisBottom = new CalnoRen.CalbeNia.Plot.Axis(calPlotModelCalibrationCurve.XUnit, CurveDirection.Top, num, (float)calPlotModelCalibrationCurve.MaxX, CalnoRen.CalbeNia.Plot.Axis.enumAxisOrientation.Horizontal, false);
                plotGenerator.YAxisLeft = new CalnoRen.CalbeNia.Plot.Axis(calPlotModelCalibrationCurve.YUnit, CurveDirection.Top, (float)calPlotModelCalibrationCurve.MinY, (float)calPlotModelCalibrationCurve.MaxY, CalnoRen.CalbeNia.Plot.Axis.enumAxisOrientation.Vertical, false);
            }
            else
            {
                // With null axes, the check before drawing skips the whole chart.
                plotGenerator.XAxisBottom = null;
                plotGenerator.YAxisLeft = null;
            }
            // Setting the flag again makes the next pass rebuild the extents from the sentinels,
            // so the first pass's extents do not carry over when a curve is set.
            calPlotmodelAutoScalingDefaults = true;
            // Same extent pass as above, now with the new curve and the mode of this call.
            if (calPlotModelCalibrationCurve != null)
            {
                float num = 0.0f;
                if (calPlotIsStandardAddition)
                    num = -1f * System.Convert.ToSingle(calPlotModelCalibrationCurve.Offset / calPlotModelCalibrationCurve.Slope);
                if ((double)num > 0.0)
                    num = 0.0f;
                if (calPlotmodelAutoScalingDefaults)
                {
                    calPlotmodelmaxx = double.MinValue;
                    calPlotmodelminx = double.MaxValue;
                    calPlotmodelmaxy = double.MinValue;
                    calPlotmodelminy = double.MaxValue;
                }
                calPlotmodelmaxx = Math.Max(calPlotModelCalibrationCurve.MaxX, calPlotmodelmaxx);
                calPlotmodelminx = Math.Min((double)num, calPlotmodelminx);
                calPlotmodelmaxy = Math.Max(calPlotModelCalibrationCurve.MaxY, calPlotmodelmaxy);
                calPlotmodelminy = Math.Min(0.0, calPlotmodelminy);
                calPlotmodelAutoScalingDefaults = false;
                // The c values written here are the ones drawn and labelled below.
                foreach (data curf in Curves)
                {
                    curf.c = calPlotModelCalibrationCurve.CalculateConcentration(curf.i);
                    if (!calPlotIsStandardAddition)
                        curf.c = Math.Max(curf.c, 0.0f);
                    if (calPlotmodelAutoScalingDefaults)
                    {
                        calPlotmodelmaxx = double.MinValue;
                        calPlotmodelminx = double.MaxValue;
                        calPlotmodelmaxy = double.MinValue;
                        calPlotmodelminy = double.MaxValue;
                    }
                    calPlotmodelmaxx = Math.Max((double)curf.c, calPlotmodelmaxx);
                    calPlotmodelminx = Math.Min((double)curf.c, calPlotmodelminx);
                    calPlotmodelmaxy = Math.Max((double)curf.i, calPlotmodelmaxy);
                    calPlotmodelminy = Math.Min((double)curf.i, calPlotmodelminy);
                    calPlotmodelAutoScalingDefaults = false;
                }
            }
            // The mode strings are "X", "Y" and "Both". Any other value leaves the axes as they
            // were constructed from the curve.
            switch (calPlotmodelAutoScaleMode)
            {
                case "X":
                    // The flag is still true only when no curve is set, so this guard also keeps
                    // the null axes from being used.
                    if (!calPlotmodelAutoScalingDefaults)
                    {
                        if (calPlotmodelSmartScaleMode == "X" || calPlotmodelSmartScaleMode == "Both")
                        {
                            // SmartScale2 receives min then max; the smart-scale mode decides
                            // whether it replaces plain range setting for this axis.
                            plotGenerator.XAxisBottom.SmartScale2(calPlotmodelminx, calPlotmodelmaxx);
                            break;
                        }
                        // The axis is left alone when its Max2 and Min2 already match the extents,
                        // or when the range has zero width.
                        if (calPlotmodelmaxx == plotGenerator.XAxisBottom.Max2 && calPlotmodelminx == plotGenerator.XAxisBottom.Min2 || calPlotmodelminx == calPlotmodelmaxx)
                            break;
                        // SetAxisValues takes the maximum first, then the minimum.
                        plotGenerator.XAxisBottom.SetAxisValues(calPlotmodelmaxx, calPlotmodelminx);
                        break;
                    }
                    break;
                case "Y":
                    if (!calPlotmodelAutoScalingDefaults)
                    {
                        if (calPlotmodelSmartScaleMode == "Y" || calPlotmodelSmartScaleMode == "Both")
                        {
                            plotGenerator.YAxisLeft.SmartScale2(calPlotmodelminy, calPlotmodelmaxy);
                            break;
                        }
                        if (calPlotmodelmaxy != plotGenerator.YAxisLeft.Max2 || calPlotmodelminy != plotGenerator.YAxisLeft.Min2)
                        {
                            // A Y range with zero width at zero is widened to -1..1 before it is
                            // applied. A zero-width range elsewhere is applied unchanged.
                            if (calPlotmodelminy == calPlotmodelmaxy && calPlotmodelminy == 0.0)
                            {
                                calPlotmodelminy--;
                                calPlotmodelmaxy++;
                            }
                            plotGenerator.YAxisLeft.SetAxisValues(calPlotmodelmaxy, calPlotmodelminy);
                            break;
                        }
                        break;
                    }
                    break;
                // Both axes are handled in turn with the same rules as the single-axis cases. Each
                // flag records whether its axis changed.
                case "Both":
                    bool flag2;
                    if (!calPlotmodelAutoScalingDefaults)
                    {
                        if (calPlotmodelSmartScaleMode == "X" || calPlotmodelSmartScaleMode == "Both")
                            flag2 = plotGenerator.XAxisBottom.SmartScale2(calPlotmodelminx, calPlotmodelmaxx);
                        else if (calPlotmodelmaxx != plotGenerator.XAxisBottom.Max2 || calPlotmodelminx != plotGenerator.XAxisBottom.Min2)
                        {
                            if (calPlotmodelminx != calPlotmodelmaxx)
                            {
                                plotGenerator.XAxisBottom.SetAxisValues(calPlotmodelmaxx, calPlotmodelminx);
                                flag2 = true;
                            }
                            else
                                flag2 = false;
                        }
                        else
                            flag2 = false;
                    }
                    else
                        flag2 = false;
                    bool flag3 = false;
                    if (calPlotmodelAutoScalingDefaults)
                        flag3 = false;
                    else if (calPlotmodelSmartScaleMode == "Y" || calPlotmodelSmartScaleMode == "Both")
                    {
                        flag3 = plotGenerator.YAxisLeft.SmartScale2(calPlotmodelminy, calPlotmodelmaxy);
                    }
                    else
                    {
                        if (calPlotmodelmaxy != plotGenerator.YAxisLeft.Max2 || calPlotmodelminy != plotGenerator.YAxisLeft.Min2)
                        {
                            if (calPlotmodelminy == calPlotmodelmaxy && calPlotmodelminy == 0.0)
                            {
                                calPlotmodelminy--;
                                calPlotmodelmaxy++;
                            }
                            plotGenerator.YAxisLeft.SetAxisValues(calPlotmodelmaxy, calPlotmodelminy);
                            flag3 = true;
                        }
                        else
                            flag3 = false;
                    }
                    break;
            }
            // Screen conversion needs both axes, so the chart is drawn only when a curve has set
            // them.
            if (plotGenerator.XAxisBottom != null && plotGenerator.YAxisLeft != null)
            {
                // DrawPlot(false) draws the base chart; the curve points, line and sample guides
                // are drawn over it.
                plotGenerator.DrawPlot(false);
                if (calPlotModelCalibrationCurve != null)
                {
                    // Each curve point becomes a filled 10x10 circle. Shifting by 5 centres it: a
                    // point at screen (100, 50) gives a square from (95, 45) to (105, 55).
                    for (int index = 0; index < calPlotModelCalibrationCurve.NPoints; ++index)
                    {
                        PointF screenCoordinates = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(calPlotModelCalibrationCurve.GetXValue(index), calPlotModelCalibrationCurve.GetYValue(index), plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                        screenCoordinates.X -= 5f;
                        screenCoordinates.Y -= 5f;
                        plotGenerator.UIAdapter.DrawEllipse(new RectangleF(screenCoordinates, new SizeF(10f, 10f)), PlotColors.Black, true);
                    }
                    // In calibration mode the line starts at the Y intercept (0, Offset),
                    // otherwise at the X intercept: with Offset 2 and Slope 4 that is (0, 2) or
                    // (-0.5, 0).
                    PointF point1_1 = isCalibration ? PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0.0, (double)calPlotModelCalibrationCurve.Offset, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset) : PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(-1.0 * (calPlotModelCalibrationCurve.Offset / calPlotModelCalibrationCurve.Slope), 0.0, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    // The line ends at the axis's Far2 with Y from Offset + X*Slope: Far2 10,
                    // Offset 2 and Slope 4 give (10, 42).
                    PointF point2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(plotGenerator.XAxisBottom.Far2, (double)calPlotModelCalibrationCurve.Offset + plotGenerator.XAxisBottom.Far2 * (double)calPlotModelCalibrationCurve.Slope, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    plotGenerator.UIAdapter.DrawLine(point1_1, point2, PlotColors.Black);
                    // RenderCanvas pushes what has been drawn so far to the view.
                    plotGenerator.UIAdapter.RenderCanvas();
                }
                foreach (data curf in Curves)
                {
                    // A sample whose concentration is exactly zero is skipped, and the samples
                    // after it and the steps below are still drawn.
                    if (calPlotModelCalibrationCurve == null || (double)curf.c == 0.0)
                        continue;
                    // The arrays receive the three corners of the guide. The lines and labels
                    // below use the points directly.
                    float[] xarr1 = new float[3];
                    float[] yarr1 = new float[3];
                    // The three points form the guide: (0, i) on the Y axis, (c, i) where the
                    // current meets the concentration, and (c, 0) on the X axis.
                    PointF point1_2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0.0, (double)curf.i, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    PointF point2_1 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates((double)curf.c, (double)curf.i, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    PointF point2_2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates((double)curf.c, 0.0, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    xarr1[0] = point1_2.X;
                    xarr1[1] = point2_1.X;
                    xarr1[2] = point2_2.X;
                    yarr1[0] = point1_2.Y;
                    yarr1[1] = point2_1.Y;
                    yarr1[2] = point2_2.Y;
                    plotGenerator.UIAdapter.DrawLine(point1_2, point2_1, PlotColors.Black);
                    plotGenerator.UIAdapter.DrawLine(point2_1, point2_2, PlotColors.Black);
                    // The current is labelled at the guide's left end and the concentration at its
                    // foot, each in its axis's format.
                    plotGenerator.UIAdapter.DrawString(plotGenerator.YAxisLeft.Format2((double)curf.i), point1_2, PlotFonts.Normal);
                    plotGenerator.UIAdapter.DrawString(plotGenerator.XAxisBottom.Format2((double)curf.c), point2_2, PlotFonts.Normal);
                    plotGenerator.UIAdapter.RenderCanvas();
                }
            }
            // In this branch calPlotIsStandardAddition is false, so the clamp to zero below always
            // applies.
            if (isCalibration && calPlotModelCalibrationCurve != null)
            {
                // The new sample's current is the first value of the _iSign row for the current
                // analyte.
                float num = (float)AnalysisResults._iSign[iAnalyte][0];
                data curf = new data();
                curf.i = num;
                // The sample is read off the curve, so it is added only when
                // AnalysisResults.CC[iAnalyte] is set.
                curf.c = calPlotModelCalibrationCurve.CalculateConcentration(num);
                if (!calPlotIsStandardAddition)
                    curf.c = Math.Max(curf.c, 0.0f);
                // The sample is appended to Curves, so every later pass and call includes it, and
                // each call with isCalibration set appends another.
                curf.style = Color.Blue;
                Curves.Add((object)curf);
                // A curve is set here, so the flag is already false and the extents from the
                // second pass are widened rather than reset.
                if (calPlotmodelAutoScalingDefaults)
                {
                    calPlotmodelmaxx = double.MinValue;
                    calPlotmodelminx = double.MaxValue;
                    calPlotmodelmaxy = double.MinValue;
                    calPlotmodelminy = double.MaxValue;
                }
                // Widening the extents by the new sample can move them outside the axes, which the
                // switch below checks.
                calPlotmodelmaxx = Math.Max((double)curf.c, calPlotmodelmaxx);
                calPlotmodelminx = Math.Min((double)curf.c, calPlotmodelminx);
                calPlotmodelmaxy = Math.Max((double)curf.i, calPlotmodelmaxy);
                calPlotmodelminy = Math.Min((double)curf.i, calPlotmodelminy);
                calPlotmodelAutoScalingDefaults = false;
                // flag1 records whether any axis changed; it stays false for unknown modes.
                bool flag1 = false;
                switch (calPlotmodelAutoScaleMode)
                {
                    // Same decisions as the first autoscale switch, now with the extents that
                    // include the new sample and with the outcome recorded.
                    case "X":
                        if (calPlotmodelAutoScalingDefaults)
                            flag1 = false;
                        else if (calPlotmodelSmartScaleMode == "X" || calPlotmodelSmartScaleMode == "Both")
                            flag1 = plotGenerator.XAxisBottom.SmartScale2(calPlotmodelminx, calPlotmodelmaxx);
                        else if ((calPlotmodelmaxx != plotGenerator.XAxisBottom.Max2 || calPlotmodelminx != plotGenerator.XAxisBottom.Min2) && calPlotmodelminx != calPlotmodelmaxx)
                        {
                            plotGenerator.XAxisBottom.SetAxisValues(calPlotmodelmaxx, calPlotmodelminx);
                            flag1 = true;
                        }
                        else
                            flag1 = false;
                        break;
                    case "Y":
                        if (calPlotmodelAutoScalingDefaults)
                            flag1 = false;
                        else if (calPlotmodelSmartScaleMode == "Y" || calPlotmodelSmartScaleMode == "Both")
                            flag1 = plotGenerator.YAxisLeft.SmartScale2(calPlotmodelminy, calPlotmodelmaxy);
                        else if (calPlotmodelmaxy != plotGenerator.YAxisLeft.Max2 || calPlotmodelminy != plotGenerator.YAxisLeft.Min2)
                        {
                            if (calPlotmodelminy == calPlotmodelmaxy && calPlotmodelminy == 0.0)
                            {
                                calPlotmodelminy--;
                                calPlotmodelmaxy++;
                            }
                            plotGenerator.YAxisLeft.SetAxisValues(calPlotmodelmaxy, calPlotmodelminy);
                            flag1 = true;
                        }
                        else
                            flag1 = false;
                        break;
                    case "Both":
                        bool flag2 = false;
                        bool flag3;
                        if (!calPlotmodelAutoScalingDefaults)
                        {
                            if (calPlotmodelSmartScaleMode == "X" || calPlotmodelSmartScaleMode == "Both")
                                flag3 = plotGenerator.XAxisBottom.SmartScale2(calPlotmodelminx, calPlotmodelmaxx);
                            else if (calPlotmodelmaxx != plotGenerator.XAxisBottom.Max2 || calPlotmodelminx != plotGenerator.XAxisBottom.Min2)
                            {
                                if (calPlotmodelminx != calPlotmodelmaxx)
                                {
                                    plotGenerator.XAxisBottom.SetAxisValues(calPlotmodelmaxx, calPlotmodelminx);
                                    flag3 = true;
                                }
                                else
                                    flag3 = false;
                            }
                            else
                                flag3 = false;
                        }
                        else
                            flag3 = false;
                        if (calPlotmodelAutoScalingDefaults)
                            flag2 = false;
                        else if (calPlotmodelSmartScaleMode == "Y" || calPlotmodelSmartScaleMode == "Both")
                        {
                            flag2 = plotGenerator.YAxisLeft.SmartScale2(calPlotmodelminy, calPlotmodelmaxy);
                        }
                        else
                        {
                            if (calPlotmodelmaxy != plotGenerator.YAxisLeft.Max2 || calPlotmodelminy != plotGenerator.YAxisLeft.Min2)
                            {
                                if (calPlotmodelminy == calPlotmodelmaxy && calPlotmodelminy == 0.0)
                                {
                                    calPlotmodelminy--;
                                    calPlotmodelmaxy++;
                                }
                                plotGenerator.YAxisLeft.SetAxisValues(calPlotmodelmaxy, calPlotmodelminy);
                                flag2 = true;
                            }
                            else
                                flag2 = false;
                        }
                        // A change on either axis triggers a full redraw.
                        flag1 = flag2 || flag3;
                        break;
                    default:
                        flag1 = false;
                        break;
                }
                // flag1 is set by the X, Y and Both cases. When it is set, the axes have changed
                // and the whole chart is redrawn. Otherwise only the new sample's marker is drawn
                // over the existing chart.
                if (flag1)
                {
                    // Both axes are non-null here, since a curve is set and they were built from
                    // it.
                    if (plotGenerator.XAxisBottom != null && plotGenerator.YAxisLeft != null)
                    {
                        // The full redraw draws the new sample's guide along with the others,
                        // since it is already in Curves.
                        plotGenerator.DrawPlot(false);
                        if (calPlotModelCalibrationCurve != null)
                        {
                            for (int index = 0; index < calPlotModelCalibrationCurve.NPoints; ++index)
                            {
                                PointF screenCoordinates = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(calPlotModelCalibrationCurve.GetXValue(index), calPlotModelCalibrationCurve.GetYValue(index), plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                                screenCoordinates.X -= 5f;
                                screenCoordinates.Y -= 5f;
                                plotGenerator.UIAdapter.DrawEllipse(new RectangleF(screenCoordinates, new SizeF(10f, 10f)), PlotColors.Black, true);
                            }
                            // isCalibration is always true in this branch, so the line starts at
                            // the Y intercept.
                            PointF point1_1 = isCalibration ? PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0.0, (double)calPlotModelCalibrationCurve.Offset, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset) : PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(-1.0 * (calPlotModelCalibrationCurve.Offset / calPlotModelCalibrationCurve.Slope), 0.0, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                            PointF point2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(plotGenerator.XAxisBottom.Far2, (double)calPlotModelCalibrationCurve.Offset + plotGenerator.XAxisBottom.Far2 * (double)calPlotModelCalibrationCurve.Slope, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                            plotGenerator.UIAdapter.DrawLine(point1_1, point2, PlotColors.Black);
                            plotGenerator.UIAdapter.RenderCanvas();
                        }
                        foreach (data curveData in Curves)
                        {
                            // As in the first pass, a sample with zero concentration is skipped
                            // and the remaining samples are still drawn.
                            if (calPlotModelCalibrationCurve == null || (double)curveData.c == 0.0)
                                continue;
                            float[] xarr1 = new float[3];
                            float[] yarr1 = new float[3];
                            PointF point1_2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0.0, (double)curveData.i, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                            PointF point2_1 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates((double)curveData.c, (double)curveData.i, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                            PointF point2_2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates((double)curveData.c, 0.0, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                            xarr1[0] = point1_2.X;
                            xarr1[1] = point2_1.X;
                            xarr1[2] = point2_2.X;
                            yarr1[0] = point1_2.Y;
                            yarr1[1] = point2_1.Y;
                            yarr1[2] = point2_2.Y;
                            plotGenerator.UIAdapter.DrawLine(point1_2, point2_1, PlotColors.Black);
                            plotGenerator.UIAdapter.DrawLine(point2_1, point2_2, PlotColors.Black);
                            plotGenerator.UIAdapter.DrawString(plotGenerator.YAxisLeft.Format2((double)curveData.i), point1_2, PlotFonts.Normal);
                            plotGenerator.UIAdapter.DrawString(plotGenerator.XAxisBottom.Format2((double)curveData.c), point2_2, PlotFonts.Normal);
                            plotGenerator.UIAdapter.RenderCanvas();
                        }
                    }
                }
                else
                {
                    // The early return clears busy itself, since it skips the SetNotBusy at the
                    // end.
                    if (calPlotModelCalibrationCurve == null || (double)curf.c == 0.0)
                    {
                        plotGenerator.UIAdapter.SetNotBusy();
                        return;
                    }
                    float[] xarr2 = new float[3];
                    float[] yarr2 = new float[3];
                    // The axes are unchanged, so only the new sample's guide is drawn over the
                    // existing chart at the same scale.
                    PointF point1 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(0.0, (double)curf.i, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    PointF point2_1 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates((double)curf.c, (double)curf.i, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    PointF point2_2 = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates((double)curf.c, 0.0, plotGenerator.XAxisBottom, plotGenerator.YAxisLeft, plotGenerator.UIAdapter.Size, plotGenerator.UIAdapter.LeftAxisOffset, plotGenerator.UIAdapter.RightAxisOffset, plotGenerator.UIAdapter.TopAxisOffset, plotGenerator.UIAdapter.BottomAxisOffset);
                    xarr2[0] = point1.X;
                    xarr2[1] = point2_1.X;
                    xarr2[2] = point2_2.X;
                    yarr2[0] = point1.Y;
                    yarr2[1] = point2_1.Y;
                    yarr2[2] = point2_2.Y;
                    plotGenerator.UIAdapter.DrawLine(point1, point2_1, PlotColors.Black);
                    plotGenerator.UIAdapter.DrawLine(point2_1, point2_2, PlotColors.Black);
                    plotGenerator.UIAdapter.DrawString(plotGenerator.YAxisLeft.Format2((double)curf.i), point1, PlotFonts.Normal);
                    plotGenerator.UIAdapter.DrawString(plotGenerator.XAxisBottom.Format2((double)curf.c), point2_2, PlotFonts.Normal);
                    plotGenerator.UIAdapter.RenderCanvas();
                }
            }
            // The busy state is cleared once drawing has finished.
            plotGenerator.UIAdapter.SetNotBusy();
        }
    }
}
