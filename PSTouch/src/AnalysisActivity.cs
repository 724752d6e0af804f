/*
 * Drives an Android analysis screen that shows an all-results table plus, for up to four analytes,
 * a results table and a plot of peak current against concentration. OnCreate builds the four plot
 * generators, wires paging, title and checkbox handlers, and registers the activity in AppSession
 * so other code can reach it. Each checkbox flips one entry of AnalysisResults.UseCurve and runs a
 * recalculate, refill and redraw chain for that analyte. OnResume recalculates everything and
 * decides which table sections, the check panel and the warning are visible from
 * AnalysisResults.AllResultsTableItems and the session's curves. OnResume and configuration
 * changes finish by calling ResizeTables.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using CalnoRen;
using CalnoRen.CalbeNia.AdvancedDraw;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;

namespace com.calnoren.pstouch
{
    [Activity(Label = "", MainLauncher = false, HardwareAccelerated = true, ConfigurationChanges =
           Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public partial class AnalysisActivity : Activity
    {
        /// <summary>
        /// One plot generator per analyte section, index 0 to 3 matching PlotGenerator1 to
        /// PlotGenerator4; ToggleAnalyteInPlot picks the generator by this numbering when it
        /// redraws.
        /// </summary>
        public PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator> PlotGenerator1;
        public PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator> PlotGenerator2;
        public PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator> PlotGenerator3;
        public PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator> PlotGenerator4;



        /// <summary>
        /// Builds the screen once; every handler is attached here, so a view missing from the
        /// AnalysisActivity layout fails at this point rather than later.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AnalysisActivity);

            // Publishes this instance through AppSession before any handler can fire, since the
            // scroll handler below already reads AppSession.MainActivity from the same session
            // object.
            AppSession.AnalysisActivity = this;


            // Any touch on the scroll area first closes the main activity's select-mode menu if it
            // is open.
            FindViewById<ScrollView>(Resource.Id.analysisscrollview).Touch += delegate (object sender, Android.Views.View.TouchEventArgs args)
            {
                if (AppSession.MainActivity.SelectModeMenuVisible)
                {
                    AppSession.MainActivity.HideSelectModeMenu();
                }
                ((ScrollView)sender).OnTouchEvent(args.Event);
            };

            //init tables
            this.PlotGenerator1 = PlotProvider.ProvidePlotGenerator(this, FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte1LinearLayout), this.Resources.DisplayMetrics.Density, null, true);
            // The Y axis is labelled as peak current in µA and the X axis as concentration in ppm;
            // the same two units are set on all four generators.
            this.PlotGenerator1.YAxisLeft.Unit2 = new CalnoRen.Units.FixedUnit("µA", "IPeak", "IPeak/µA");
            this.PlotGenerator1.XAxisBottom.Unit2 = new CalnoRen.Units.FixedUnit("ppm", "Concentration", "Conc/ppm");

            // Both axes start with the range -2 to 2.01 until real data is drawn.
            this.PlotGenerator1.YAxisLeft.SetAxisValues(-2, 2.01);
            this.PlotGenerator1.XAxisBottom.SetAxisValues(-2, 2.01);

            // Each generator gets its own resize handler, so a layout change of one plot only
            // triggers the handler for that analyte.
            this.PlotGenerator1.Resize += PlotGenerator1OnResize;

            // Same setup as PlotGenerator1, bound to the second analyte's AdvancedDrawLinearLayout
            // and scaled by the same display density.
            this.PlotGenerator2 = PlotProvider.ProvidePlotGenerator(this, FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte2LinearLayout), this.Resources.DisplayMetrics.Density, null, true);

            this.PlotGenerator2.YAxisLeft.Unit2 = new CalnoRen.Units.FixedUnit("µA", "IPeak", "IPeak/µA");
            this.PlotGenerator2.XAxisBottom.Unit2 = new CalnoRen.Units.FixedUnit("ppm", "Concentration", "Conc/ppm");

            this.PlotGenerator2.YAxisLeft.SetAxisValues(-2, 2.01);
            this.PlotGenerator2.XAxisBottom.SetAxisValues(-2, 2.01);

            this.PlotGenerator2.Resize += PlotGenerator2OnResize;

            this.PlotGenerator3 = PlotProvider.ProvidePlotGenerator(this, FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte3LinearLayout), this.Resources.DisplayMetrics.Density, null, true);

            this.PlotGenerator3.YAxisLeft.Unit2 = new CalnoRen.Units.FixedUnit("µA", "IPeak", "IPeak/µA");
            this.PlotGenerator3.XAxisBottom.Unit2 = new CalnoRen.Units.FixedUnit("ppm", "Concentration", "Conc/ppm");

            this.PlotGenerator3.YAxisLeft.SetAxisValues(-2, 2.01);
            this.PlotGenerator3.XAxisBottom.SetAxisValues(-2, 2.01);
            this.PlotGenerator3.Resize += PlotGenerator3OnResize;

            this.PlotGenerator4 = PlotProvider.ProvidePlotGenerator(this, FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte4LinearLayout), this.Resources.DisplayMetrics.Density, null, true);

            this.PlotGenerator4.YAxisLeft.Unit2 = new CalnoRen.Units.FixedUnit("µA", "IPeak", "IPeak/µA");
            this.PlotGenerator4.XAxisBottom.Unit2 = new CalnoRen.Units.FixedUnit("ppm", "Concentration", "Conc/ppm");

            this.PlotGenerator4.YAxisLeft.SetAxisValues(-2, 2.01);
            this.PlotGenerator4.XAxisBottom.SetAxisValues(-2, 2.01);

            this.PlotGenerator4.Resize += PlotGenerator4OnResize;


            // The layouts named Right are wired to the Previous handlers and those named Left to
            // the Next handlers, for the all-results table and for each analyte table alike.
            this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsRightLinearLayout).Touch += TableAllResultsPreviousOnTouch;
            this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsLeftLinearLayout).Touch += TableAllResultsNextOnTouch;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsRightLinearLayout).Touch += TableAnalyte1ResultsPreviousOnTouch;
            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsLeftLinearLayout).Touch += TableAnalyte1ResultsNextOnTouch;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsRightLinearLayout).Touch += TableAnalyte2ResultsPreviousOnTouch;
            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsLeftLinearLayout).Touch += TableAnalyte2ResultsNextOnTouch;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsRightLinearLayout).Touch += TableAnalyte3ResultsPreviousOnTouch;
            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsLeftLinearLayout).Touch += TableAnalyte3ResultsNextOnTouch;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsRightLinearLayout).Touch += TableAnalyte4ResultsPreviousOnTouch;
            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsLeftLinearLayout).Touch += TableAnalyte4ResultsNextOnTouch;

            // Tapping a section title runs that section's title handler, one per table.
            this.FindViewById(Resource.Id.tableAllResultsTitleLinearLayout).Click += AllResultsTitleOnClick;
            this.FindViewById(Resource.Id.tableAnalyte1ResultsTitleLinearLayout).Click += Analyte1ResultsTitleOnClick;
            this.FindViewById(Resource.Id.tableAnalyte2ResultsTitleLinearLayout).Click += Analyte2ResultsTitleOnClick;
            this.FindViewById(Resource.Id.tableAnalyte3ResultsTitleLinearLayout).Click += Analyte3ResultsTitleOnClick;
            this.FindViewById(Resource.Id.tableAnalyte4ResultsTitleLinearLayout).Click += Analyte4ResultsTitleOnClick;

            //hide previous buttons

            this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsRightLinearLayout).Visibility = Android.Views.ViewStates.Invisible;

            // The previous controls start hidden because every page index starts at its first
            // page.
            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsRightLinearLayout).Visibility = Android.Views.ViewStates.Invisible;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsRightLinearLayout).Visibility = Android.Views.ViewStates.Invisible;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsRightLinearLayout).Visibility = Android.Views.ViewStates.Invisible;

            this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsRightLinearLayout).Visibility = Android.Views.ViewStates.Invisible;

            //Analyte1
            this.FindViewById<CheckBox>(Resource.Id.analysis1CheckBox1).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(0, 0);
            // Checkbox analysisNCheckBoxM calls ToggleAnalyteInPlot(N-1, M-1). The lambdas ignore
            // the new checked state and flip UseCurve instead, so the array stays in step with the
            // box only while each change raises exactly one event.
            this.FindViewById<CheckBox>(Resource.Id.analysis1CheckBox2).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(0, 1);
            this.FindViewById<CheckBox>(Resource.Id.analysis1CheckBox3).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(0, 2);
            this.FindViewById<CheckBox>(Resource.Id.analysis1CheckBox4).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(0, 3);

            //Analyte2
            this.FindViewById<CheckBox>(Resource.Id.analysis2CheckBox1).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(1, 0);
            this.FindViewById<CheckBox>(Resource.Id.analysis2CheckBox2).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(1, 1);
            this.FindViewById<CheckBox>(Resource.Id.analysis2CheckBox3).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(1, 2);
            this.FindViewById<CheckBox>(Resource.Id.analysis2CheckBox4).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(1, 3);

            //Analyte3
            this.FindViewById<CheckBox>(Resource.Id.analysis3CheckBox1).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(2, 0);
            this.FindViewById<CheckBox>(Resource.Id.analysis3CheckBox2).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(2, 1);
            this.FindViewById<CheckBox>(Resource.Id.analysis3CheckBox3).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(2, 2);
            this.FindViewById<CheckBox>(Resource.Id.analysis3CheckBox4).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(2, 3);

            //Analyte4
            this.FindViewById<CheckBox>(Resource.Id.analysis4CheckBox1).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(3, 0);
            this.FindViewById<CheckBox>(Resource.Id.analysis4CheckBox2).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(3, 1);
            this.FindViewById<CheckBox>(Resource.Id.analysis4CheckBox3).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(3, 2);
            this.FindViewById<CheckBox>(Resource.Id.analysis4CheckBox4).CheckedChange += (a, b) => this.ToggleAnalyteInPlot(3, 3);
        }


        #region TableAllResults

        /// <summary>
        /// Flips whether curve iCurvePeaks counts for analyte iAnalyte, then refreshes.
        /// AnalysisResults is recalculated and its shared tables and plot are rebuilt before this
        /// activity refills the analyte table and draws, so the UI reads fresh results. An iAnalyte
        /// outside 0 to 3 still runs the shared AnalysisResults steps but matches no switch case,
        /// so no table or plot in this activity is updated.
        /// </summary>
        void ToggleAnalyteInPlot(int iAnalyte, int iCurvePeaks)
        {
            // While this flag is true, checkbox events are dropped without touching UseCurve, so
            // setting checkboxes from code under the flag leaves the selection unchanged.
            if (this.IgnoreAnalysisInputFieldOnTextChanged == true) { return; }

            AnalysisResults.UseCurve[iAnalyte, iCurvePeaks] = !AnalysisResults.UseCurve[iAnalyte, iCurvePeaks];
            // Passes false here, while OnResume passes true to the same call.
            AnalysisResults.ReCalcAll(false);
            AnalysisResults.FillTableAllResults();
            AnalysisResults.CreatePlot(iAnalyte);
            AnalysisResults.ShowAnalyteResult(iAnalyte);
            // Maps the analyte index to its own table filler and plot generator: 0 to
            // PlotGenerator1, up to 3 to PlotGenerator4.
            switch (iAnalyte)
            {
                case 0:
                    this.FillTableAnalyte1Results();
                    this.DrawPlot(0, this.PlotGenerator1);
                    break;
                case 1:
                    this.FillTableAnalyte2Results();
                    this.DrawPlot(1, this.PlotGenerator2);
                    break;
                case 2:
                    this.FillTableAnalyte3Results();
                    this.DrawPlot(2, this.PlotGenerator3);
                    break;
                case 3:
                    this.FillTableAnalyte4Results();
                    this.DrawPlot(3, this.PlotGenerator4);
                    break;

            }
        }

        /// <summary>
        /// Current page, last page and columns per page of the all-results table; only the column
        /// count of 4 has a non-zero start value.
        /// </summary>
        int TableAllResultsCurrentIndex = 0;
        int TableAllResultsCurrentIndexMax = 0;
        int TableAllResultsColumns = 4;

        /// <summary>
        /// Guard read by ToggleAnalyteInPlot; while true, checkbox changes do not alter the curve
        /// selection.
        /// </summary>
        bool IgnoreAnalysisInputFieldOnTextChanged = false;

        /// <summary>
        /// Column count and current and last page index for each of the four analyte tables, all
        /// starting at 0.
        /// </summary>
        int TableAnalytesResultsColumns;
        int TableAnalyte1ResultsCurrentIndex;
        int TableAnalyte1ResultsCurrentIndexMax;
        int TableAnalyte2ResultsCurrentIndex;
        int TableAnalyte2ResultsCurrentIndexMax;
        int TableAnalyte3ResultsCurrentIndex;
        int TableAnalyte3ResultsCurrentIndexMax;
        int TableAnalyte4ResultsCurrentIndex;
        int TableAnalyte4ResultsCurrentIndexMax;

        /// <summary>
        /// Recalculates all results on every resume and rebuilds visibility from scratch, so state
        /// from an earlier visit never carries over. The check panel and the warning are hidden
        /// first and shown again only by the branch below.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();


            AnalysisResults.ReCalcAll(true);

            this.FindViewById<LinearLayout>(Resource.Id.analysischecklinearlayout).Visibility = Android.Views.ViewStates.Gone;

            this.FindViewById<TextView>(Resource.Id.logicwarningtextview).Visibility = Android.Views.ViewStates.Gone;


            // The flag starts true and is cleared only when the first all-results item exists and
            // is not null; the four analyte sections below require it to be cleared, and the check
            // panel further down requires it to stay set.
            bool hasResults = true;


            //the results table
            if (AnalysisResults.AllResultsTableItems.Count > 0 && AnalysisResults.AllResultsTableItems[0] != null)
            {
                hasResults = false;
                this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsLinearLayout).Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.tableAllResultsLinearLayout).Visibility = Android.Views.ViewStates.Gone;
            }



            // Analyte section k (1 to 4) is shown only if the list holds more than k-1 items and
            // item k-1 and its Name are both not null; its title becomes "- " followed by that
            // name. Example: three items with names shows sections 1 to 3 and hides section 4.
            if (!hasResults && AnalysisResults.AllResultsTableItems.Count > 0 && AnalysisResults.AllResultsTableItems[0] != null && AnalysisResults.AllResultsTableItems[0].Name != null)
            {
                this.FindViewById<TextView>(Resource.Id.tableAnalyte1ResultsTitleTextView).Text = "- " + AnalysisResults.AllResultsTableItems[0].Name;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte1LinearLayout).Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte1ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte1LinearLayout).Visibility = Android.Views.ViewStates.Gone;
            }



            if (!hasResults && AnalysisResults.AllResultsTableItems.Count > 1 && AnalysisResults.AllResultsTableItems[1] != null && AnalysisResults.AllResultsTableItems[1].Name != null)
            {
                this.FindViewById<TextView>(Resource.Id.tableAnalyte2ResultsTitleTextView).Text = "- " + AnalysisResults.AllResultsTableItems[1].Name;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte2LinearLayout).Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte2ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte2LinearLayout).Visibility = Android.Views.ViewStates.Gone;
            }


            if (!hasResults && AnalysisResults.AllResultsTableItems.Count > 2 && AnalysisResults.AllResultsTableItems[2] != null && AnalysisResults.AllResultsTableItems[2].Name != null)
            {
                this.FindViewById<TextView>(Resource.Id.tableAnalyte3ResultsTitleTextView).Text = "- " + AnalysisResults.AllResultsTableItems[2].Name;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte3LinearLayout).Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte3ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte3LinearLayout).Visibility = Android.Views.ViewStates.Gone;
            }



            if (!hasResults && AnalysisResults.AllResultsTableItems.Count > 3 && AnalysisResults.AllResultsTableItems[3] != null && AnalysisResults.AllResultsTableItems[3].Name != null)
            {
                this.FindViewById<TextView>(Resource.Id.tableAnalyte4ResultsTitleTextView).Text = "- " + AnalysisResults.AllResultsTableItems[3].Name;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Visible;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte4LinearLayout).Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsTitleLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<LinearLayout>(Resource.Id.tableAnalyte4ResultsContainerLinearLayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<AdvancedDrawLinearLayout>(Resource.Id.tableAnalyte4LinearLayout).Visibility = Android.Views.ViewStates.Gone;
            }


            // When the flag is still set, the check panel is shown and the session curves are
            // scanned for MeasType values 4 through 7.
            if (hasResults)
            {
                this.FindViewById<LinearLayout>(Resource.Id.analysischecklinearlayout).Visibility = Android.Views.ViewStates.Visible;

                bool isOneAnalyteSeen = false;
                // For each value i, the inner loop looks for any curve whose MeasType cast to int
                // equals i. Once one value in the range has no such curve, isOneAnalyteSeen
                // becomes true, and any later value that does have a curve shows the warning.
                // Example: curves of types 4 and 6 only: i=4 found, i=5 missing sets the flag, i=6
                // found shows the warning. Types 4 and 5 only, or none at all, never show it.
                for (int i = 4; i <= 7; i++)
                {
                    bool isThisAnAnalyte = false;
                    foreach (CurveWithSettings item in AppSession.CurvesGeneratorSessionManager.CurvesAndSettings)
                    {
                        if ((int)item.MeasType == i)
                        {
                            if (!isOneAnalyteSeen)
                            {
                                isThisAnAnalyte = true;
                            }
                            else
                            {
                                this.FindViewById<TextView>(Resource.Id.logicwarningtextview).Visibility = Android.Views.ViewStates.Visible;
                            }
                            // Only the first matching curve matters for each value, so duplicates
                            // of the same MeasType change nothing.
                            break;
                        }
                    }
                    // Reached both when no curve matched i and when a match came after the flag
                    // was already set; in the second case the flag is simply set again.
                    if (!isThisAnAnalyte)
                    {
                        isOneAnalyteSeen = true;
                    }
                }
            }
            else
            {
                // With items present, the check panel and warning stay hidden.
                this.FindViewById<LinearLayout>(Resource.Id.analysischecklinearlayout).Visibility = Android.Views.ViewStates.Gone;
                this.FindViewById<TextView>(Resource.Id.logicwarningtextview).Visibility = Android.Views.ViewStates.Gone;
            }

            // Resizing runs last, after every section's visibility has been settled.
            this.ResizeTables();
        }

        /// <summary>
        /// The Activity attribute lists orientation and screen size changes, so rotation calls this
        /// method instead of recreating the activity; the tables must therefore be resized here, or
        /// they keep their old layout.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            this.ResizeTables();
        }
        #endregion

    }
}
