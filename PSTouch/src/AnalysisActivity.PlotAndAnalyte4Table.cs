using System;
using System.Collections;
using Android.App;
using Android.OS;
using Android.Runtime;
using System.Drawing;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.CalbeNia;
using CalnoRen.Core;
using CalnoRen.Data;
using System.IO.Ports;
using System.Threading;
using CalnoRen.Comm;
using CalnoRen.Plottables;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Content;
using Android.Text;
using Android.Hardware.Usb;
using Android.Bluetooth;
using Android.Views.InputMethods;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Android.Content.PM;
using System.Runtime.ConstrainedExecution;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using AButton = Android.Widget.Button;
using ASpinner = Android.Widget.Spinner;
using AView = Android.Views.View;
using Android.Text;
using System.Drawing;
using AndroidX.AppCompat.App;
using System.Timers;
using System.Threading;
using CalnoRen.CalbeNia.Plot;
#if __ANDROID__
using CalnoRen.CalbeNia;
using AThread = global::Java.Lang.Thread;
using IAppProvider = CalnoRen.Presentation.Cross.IAndroidAppProvider;
using static Android.Content.PM.PackageManager;
using CalnoRen.Data.DataFiles.ExportSettings;
using SkiaSharp;
using SkiaSharp.Views.Android;
#endif
namespace com.calnoren.pstouch
{
    public partial class AnalysisActivity : Activity
    {

        private void DrawPlot(int iAnalyte, PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator> plotGenerator)
        {
            double calPlotmodelmaxx = Double.MinValue;
            double calPlotmodelminx = Double.MaxValue;
            double calPlotmodelmaxy = Double.MinValue;
            double calPlotmodelminy = Double.MaxValue;
            bool calPlotmodelAutoScalingDefaults;
            string calPlotmodelAutoScaleMode = "Both";
            string calPlotmodelSmartScaleMode = "Both";
            var Curves = new System.Collections.ArrayList();
            CalibrationCurve calPlotModelCalibrationCurve = null;
            bool isCalibration = ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.Calibration;
            bool calPlotIsStandardAddition = !isCalibration;

            if (AnalysisResults.CC[iAnalyte] != null)
            {
                switch (iAnalyte)
                {
                    case 0:
                        if (FindViewById<TextView>(Resource.Id.TableAnalyte1).Visibility == ViewStates.Visible)
                        {
                            FillTableAnalyte1Results();
                        }
                        FindViewById<TextView>(Resource.Id.TableAnalyte1).Visibility = ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte1Layout).Visibility = ViewStates.Visible;

                        break;
                    case 1:
                        if (FindViewById<TextView>(Resource.Id.TableAnalyte2).Visibility == ViewStates.Visible)
                        {
                            FillTableAnalyte2Results();
                        }
                        FindViewById<TextView>(Resource.Id.TableAnalyte2).Visibility = ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte2Layout).Visibility = ViewStates.Visible;
                        break;
                    case 2:
                        if (FindViewById<TextView>(Resource.Id.TableAnalyte3).Visibility == ViewStates.Visible)
                        {
                            FillTableAnalyte3Results();
                        }
                        FindViewById<TextView>(Resource.Id.TableAnalyte3).Visibility = ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte3Layout).Visibility = ViewStates.Visible;
                        break;
                    case 3:
                        if (FindViewById<TextView>(Resource.Id.TableAnalyte4).Visibility == ViewStates.Visible)
                        {
                            FillTableAnalyte4Results();
                        }
                        FindViewById<TextView>(Resource.Id.TableAnalyte4).Visibility = ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte4Layout).Visibility = ViewStates.Visible;
                        break;
                    default:
                        break;
                }

                #region FillSpecificData
                plotGenerator.UIAdapter.ThreadManager.QueueThread(() =>
                {


                }, enumThreadType.Foreground, true);
                #endregion
            }
            else
            {
                switch (iAnalyte)
                {
                    case 0:
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte1Layout).Visibility = ViewStates.Gone;
                        FindViewById<TextView>(Resource.Id.TableAnalyte1).Visibility = ViewStates.Visible;
                        FillTableAnalyte1Results();

                        break;
                    case 1:
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte2Layout).Visibility = ViewStates.Gone;
                        FindViewById<TextView>(Resource.Id.TableAnalyte2).Visibility = ViewStates.Visible;
                        FillTableAnalyte2Results();
                        break;
                    case 2:
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte3Layout).Visibility = ViewStates.Gone;
                        FindViewById<TextView>(Resource.Id.TableAnalyte3).Visibility = ViewStates.Visible;
                        FillTableAnalyte3Results();
                        break;
                    case 3:
                        FindViewById<LinearLayout>(Resource.Id.TableAnalyte4Layout).Visibility = ViewStates.Gone;
                        FindViewById<TextView>(Resource.Id.TableAnalyte4).Visibility = ViewStates.Visible;
                        FillTableAnalyte4Results();
                        break;
                    default:
                        break;
                }

            }
        }
        public void FillTableAnalyte4Results()
        {
            IgnoreAnalysisInputFieldOnTextChanged = true;


            if (TableAnalytesResultsColumns - 1 > 0)
            {
                FindViewById<TextView>(Resource.Id.TableAnalyte4Point1).Text = TableAnalyte4ResultsCurrentIndex == 0 ? "Sample"
                                                                               : TableAnalyte4ResultsCurrentIndex == 1 ? "St. 1"
                                                                               : TableAnalyte4ResultsCurrentIndex == 2 ? "St. 2"
                                                                               : TableAnalyte4ResultsCurrentIndex == 3 ? "St. 3"
                                                                               : TableAnalyte4ResultsCurrentIndex == 4 ? "St. 4"
                                                                               : "";
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint1).Checked = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex].Use;
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint1).Enabled = TableAnalyte4ResultsCurrentIndex == 0 ? ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition : true;
                FindViewById<TextView>(Resource.Id.TableAnalyte4CCellppmPoint1).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex].CCellppm;
                FindViewById<TextView>(Resource.Id.TableAnalyte4EPeakVPoint1).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex].EPeakV;
                FindViewById<TextView>(Resource.Id.TableAnalyte4IPeakuAPoint1).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex].IPeakuA;
                FindViewById<TextView>(Resource.Id.TableAnalyte4TotalAddedVolumePoint1).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.TableAnalyte4DilutionFactorPoint1).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex].DilutionFactor;

            }
            if (TableAnalytesResultsColumns - 1 > 1)
            {
                FindViewById<TextView>(Resource.Id.TableAnalyte4Point2).Text = TableAnalyte4ResultsCurrentIndex + 1 == 0 ? "Sample"
                                                                               : TableAnalyte4ResultsCurrentIndex + 1 == 1 ? "St. 1"
                                                                               : TableAnalyte4ResultsCurrentIndex + 1 == 2 ? "St. 2"
                                                                               : TableAnalyte4ResultsCurrentIndex + 1 == 3 ? "St. 3"
                                                                               : TableAnalyte4ResultsCurrentIndex + 1 == 4 ? "St. 4"
                                                                               : "";
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint2).Checked = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 1].Use;
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint2).Enabled = TableAnalyte4ResultsCurrentIndex + 1 == 0 ? ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition : true;
                FindViewById<TextView>(Resource.Id.TableAnalyte4CCellppmPoint2).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 1].CCellppm;
                FindViewById<TextView>(Resource.Id.TableAnalyte4EPeakVPoint2).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 1].EPeakV;
                FindViewById<TextView>(Resource.Id.TableAnalyte4IPeakuAPoint2).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 1].IPeakuA;
                FindViewById<TextView>(Resource.Id.TableAnalyte4TotalAddedVolumePoint2).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 1].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.TableAnalyte4DilutionFactorPoint2).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 1].DilutionFactor;

            }
            if (TableAnalytesResultsColumns - 1 > 2)
            {
                FindViewById<TextView>(Resource.Id.TableAnalyte4Point3).Text = TableAnalyte4ResultsCurrentIndex + 2 == 0 ? "Sample"
                                                                               : TableAnalyte4ResultsCurrentIndex + 2 == 1 ? "St. 1"
                                                                               : TableAnalyte4ResultsCurrentIndex + 2 == 2 ? "St. 2"
                                                                               : TableAnalyte4ResultsCurrentIndex + 2 == 3 ? "St. 3"
                                                                               : TableAnalyte4ResultsCurrentIndex + 2 == 4 ? "St. 4"
                                                                               : "";
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint3).Checked = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 2].Use;
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint3).Enabled = TableAnalyte4ResultsCurrentIndex + 2 == 0 ? ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition : true;
                FindViewById<TextView>(Resource.Id.TableAnalyte4CCellppmPoint3).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 2].CCellppm;
                FindViewById<TextView>(Resource.Id.TableAnalyte4EPeakVPoint3).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 2].EPeakV;
                FindViewById<TextView>(Resource.Id.TableAnalyte4IPeakuAPoint3).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 2].IPeakuA;
                FindViewById<TextView>(Resource.Id.TableAnalyte4TotalAddedVolumePoint3).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 2].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.TableAnalyte4DilutionFactorPoint3).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 2].DilutionFactor;

            }
            if (TableAnalytesResultsColumns - 1 > 3)
            {
                FindViewById<TextView>(Resource.Id.TableAnalyte4Point4).Text = TableAnalyte4ResultsCurrentIndex + 3 == 0 ? "Sample"
                                                                               : TableAnalyte4ResultsCurrentIndex + 3 == 1 ? "St. 1"
                                                                               : TableAnalyte4ResultsCurrentIndex + 3 == 2 ? "St. 2"
                                                                               : TableAnalyte4ResultsCurrentIndex + 3 == 3 ? "St. 3"
                                                                               : TableAnalyte4ResultsCurrentIndex + 3 == 4 ? "St. 4"
                                                                               : "";
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint4).Checked = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 3].Use;
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint4).Enabled = TableAnalyte4ResultsCurrentIndex + 3 == 0 ? ((ScanMethod)AppSession.SelectedMeasurement.Method).Determination == enumDetermination.StandardAddition : true;
                FindViewById<TextView>(Resource.Id.TableAnalyte4CCellppmPoint4).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 3].CCellppm;
                FindViewById<TextView>(Resource.Id.TableAnalyte4EPeakVPoint4).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 3].EPeakV;
                FindViewById<TextView>(Resource.Id.TableAnalyte4IPeakuAPoint4).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 3].IPeakuA;
                FindViewById<TextView>(Resource.Id.TableAnalyte4TotalAddedVolumePoint4).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 3].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.TableAnalyte4DilutionFactorPoint4).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 3].DilutionFactor;

            }
            if (TableAnalytesResultsColumns - 1 > 4)
            {
                FindViewById<TextView>(Resource.Id.TableAnalyte4Point5).Text = TableAnalyte4ResultsCurrentIndex + 4 == 0 ? "Sample"
                                                                               : TableAnalyte4ResultsCurrentIndex + 4 == 1 ? "St. 1"
                                                                               : TableAnalyte4ResultsCurrentIndex + 4 == 2 ? "St. 2"
                                                                               : TableAnalyte4ResultsCurrentIndex + 4 == 3 ? "St. 3"
                                                                               : TableAnalyte4ResultsCurrentIndex + 4 == 4 ? "St. 4"
                                                                               : "";
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint5).Checked = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 4].Use;
                FindViewById<CheckBox>(Resource.Id.TableAnalyte4UsePoint5).Enabled = TableAnalyte4ResultsCurrentIndex + 4 == 0 ? ((ScanMethod)AppSession.MethodForEditor).Determination == enumDetermination.StandardAddition : true;
                FindViewById<TextView>(Resource.Id.TableAnalyte4CCellppmPoint5).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 4].CCellppm;
                FindViewById<TextView>(Resource.Id.TableAnalyte4EPeakVPoint5).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 4].EPeakV;
                FindViewById<TextView>(Resource.Id.TableAnalyte4IPeakuAPoint5).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 4].IPeakuA;
                FindViewById<TextView>(Resource.Id.TableAnalyte4TotalAddedVolumePoint5).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 4].TotalAddedVolume;
                FindViewById<TextView>(Resource.Id.TableAnalyte4DilutionFactorPoint5).Text = AnalysisResults.Analyte4ResultsTableItems[TableAnalyte4ResultsCurrentIndex + 4].DilutionFactor;

            }




            IgnoreAnalysisInputFieldOnTextChanged = false;

        }

        private void PlotGenerator1OnResize() { PlotGenerator1.UIAdapter.RunOnPlotThread("DrawPlotGenerator1", delegate () { DrawPlot(0, PlotGenerator1); }); }

        private void DrawAnalyte1OnPlotGenerator1() { DrawPlot(0, PlotGenerator1); }

        private void PlotGenerator2OnResize() { PlotGenerator2.UIAdapter.RunOnPlotThread("DrawPlotGenerator2", delegate () { DrawPlot(1, PlotGenerator2); }); }

        private void DrawAnalyte1OnPlotGenerator2() { DrawPlot(0, PlotGenerator2); }

        private void PlotGenerator3OnResize() { PlotGenerator3.UIAdapter.RunOnPlotThread("DrawPlotGenerator3", delegate () { DrawPlot(2, PlotGenerator3); }); }

        private void DrawAnalyte1OnPlotGenerator3() { DrawPlot(0, PlotGenerator3); }


        private void PlotGenerator4OnResize() { PlotGenerator4.UIAdapter.RunOnPlotThread("DrawPlotGenerator4", delegate () { DrawPlot(3, PlotGenerator4); }); }

        private void DrawAnalyte1OnPlotGenerator4() { DrawPlot(0, PlotGenerator4); }


        public class AllResultsTableItem
        {
            public string Name = "";
            public string CSampleppm = "";
            public string CCellppm = "";
            public string CorrR2 = "";
            public string Slope = "";

            public AllResultsTableItem(string name, string cSampleppm, string cCellppm, string corrR2, string slope)
            {
                Name = name;
                CSampleppm = cSampleppm;
                CCellppm = cCellppm;
                CorrR2 = corrR2;
                Slope = slope;
            }

            public AllResultsTableItem()
            {
            }
        }
        public class AnalyteResultsTableItem
        {
            public string Name = "";
            public bool Use = true;
            public string CCellppm = "0";
            public string EPeakV = "0";
            public string IPeakuA = "0";
            public string TotalAddedVolume = "0";
            public string DilutionFactor = "0";
            public AnalyteResultsTableItem(string name, bool use, string cCellppm, string epeakV, string ipeakuA, string totalAddedVolume, string dilutionFactor)
            {
                Name = name;
                Use = use;
                CCellppm = cCellppm;
                EPeakV = epeakV;
                IPeakuA = ipeakuA;
                TotalAddedVolume = totalAddedVolume;
                DilutionFactor = dilutionFactor;
            }
            public AnalyteResultsTableItem()
            {
            }
        }

        private class data
        {
            public float i, c;
            public Color style;
        }
    }
}
