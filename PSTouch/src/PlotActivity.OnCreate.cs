/*
 * Builds the plot screen when the activity is created. It inflates the layout, obtains a
 * curves-generator session manager from PlotProvider and stores it on AppSession, then copies the
 * saved display preferences into the plot settings and that manager. Next it looks up the menus,
 * buttons and checkboxes and wires them to touch and change handlers kept in other parts of this
 * partial class. It also routes the manager's curve, peak, busy and selection events to activity
 * handlers. Settings are pushed into the plot before the checkboxes read them back, and the
 * activity is published on AppSession only after its view fields are assigned.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CalnoRen.Data;
using CalnoRen.CalbeNia.Plot;
using CurveSettings = CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using Drawable = Android.Graphics.Drawables.Drawable;
using EventArgs = System.EventArgs;
using CalnoRen.Core.Plot;
using CalnoRen.Plottables;
using Math = System.Math;
using Orientation = Android.Widget.Orientation;


namespace com.calnoren.pstouch
{
    public partial class PlotActivity : Activity, IPlotActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Android requires the base implementation to run before the activity does its own
            // setup.
            base.OnCreate(bundle);

            // The layout must be inflated before any FindViewById call below, or the lookups find
            // no views.
            SetContentView(Resource.Layout.PlotLayout);

            // Orientation comes from the system display size, not the activity's window. For
            // example, 1920x1080 gives Horizontal, while a square 1080x1080 screen gives Vertical
            // because the comparison is strict.
            LastLoadedOrientation = Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels > Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels ? Orientation.Horizontal : Orientation.Vertical;

            //create/get a new plot generator
            AppSession.CurvesGeneratorSessionManager = PlotProvider.ProvideSessionManagerCurvesGenerator(AppSession.SessionManager, this, FindViewById<ViewGroup>(Resource.Id.curves_plot), FindViewById<ViewGroup>(Resource.Id.ll_plot), Resources.DisplayMetrics.Density, new CalnoRen.Android1.Core.Plot.UIAdapters.PlotOnTouchListener(this));
            // The lambda captures this activity, so each resize reported by the manager re-lays
            // the curve icon container of this instance.
            AppSession.CurvesGeneratorSessionManager.Resize += () => ResizeCurveIconContainer();

            CbShowTips = FindViewById<CheckBox>(Resource.Id.cb_show_tips);
            // The box is loaded from HideTips, and its change handler writes back to HideTips, so
            // its checked state and that setting stay equal.
            CbShowTips.Checked = AppSession.Settings.HideTips;
            CbShowTips.CheckedChange += (sender, args) =>
            {
                AppSession.Settings.HideTips = args.IsChecked;
            };

            FindViewById<TextView>(Resource.Id.tips_label).Touch += (sender, args) =>
            {
                // Toggles only on finger-up, so one tap flips the box once rather than on every
                // down and move event. The toggle raises CheckedChange, which updates the stored
                // setting.
                if (args.Event.Action == MotionEventActions.Up) CbShowTips.Checked = !CbShowTips.Checked;
            };

            // set visibility settings based on user preference (restore)
            CurveSettings.PlotSettings.ShowGrid = AppSession.Settings.ShowGrid;
            CurveSettings.PlotSettings.ShowOrigins = AppSession.Settings.ShowOrigins;
            CurveSettings.CurveSettings.ShowCurvePointSymbols = AppSession.Settings.ShowCurvePointSymbols;
            AppSession.CurvesGeneratorSessionManager.YAxisLeft.UseSmartScaling = AppSession.Settings.UseSmartScaling;
            AppSession.CurvesGeneratorSessionManager.YAxisRight.UseSmartScaling = AppSession.Settings.UseSmartScaling;
            // Restores the canvas width/height factor before any curves are drawn.
            AppSession.CurvesGeneratorSessionManager.UIAdapter.DirectCanvasWidthHeightFactor = AppSession.Settings.DirectCanvasWidthHeightFactor;

            var curvesView = FindViewById<LinearLayout>(Resource.Id.curves_view);
            // Converts the left axis offset to pixels with the session DPI factor.
            var offsetX = AppSession.CurvesGeneratorSessionManager.UIAdapter.LeftAxisOffset * AppSession.DPIScaleFactor;

            // Runs a measure pass before the first layout, so MeasuredWidth has a value here.
            curvesView.Measure(1000, 1000);
            var curvesViewWidth = curvesView.MeasuredWidth;

            // Works out to 0.4 × (offsetX − width), rounded. For example, with offsetX 100 and
            // width 60 the difference is 40, giving 20 − 4 = 16. With offsetX 50 and width 100 it
            // gives −25 + 5 = −20, a negative margin that shifts the view left.
            var centeredX = (int)(Math.Round((((float)offsetX - curvesViewWidth) / 2) - ((offsetX - curvesViewWidth) * 0.1)));

            // The top margin is the top axis offset scaled to pixels, with no centring step.
            var offsetY = AppSession.CurvesGeneratorSessionManager.UIAdapter.TopAxisOffset * AppSession.DPIScaleFactor;

            (curvesView.LayoutParameters as ViewGroup.MarginLayoutParams).LeftMargin = Convert.ToInt32(Math.Round((float)centeredX));
            (curvesView.LayoutParameters as ViewGroup.MarginLayoutParams).TopMargin = Convert.ToInt32(Math.Round((float)offsetY));


            // Routes the manager's curve events to handlers in this activity. These handlers are
            // not invoked for events raised before this point.
            AppSession.CurvesGeneratorSessionManager.CurvesAdded += CurvesGeneratorOnCurvesAdded;
            AppSession.CurvesGeneratorSessionManager.CurveRemoved += CurvesGeneratorOnCurveRemoved;
            AppSession.CurvesGeneratorSessionManager.CurveVisibilityChanged += CurvesGeneratorOnCurveVisibilityChanged;
            AppSession.CurvesGeneratorSessionManager.ShowCurvesOnSameAxes += CurvesGeneratorOnShowCurvesOnSameAxes;
            AppSession.CurvesGeneratorSessionManager.SelectedCurveChanged += CurvesGeneratorOnSelectedCurveChanged;
            AppSession.CurvesGeneratorSessionManager.PeakRemoved += CurvesGeneratorOnPeakRemoved;

            AppSession.CurvesGeneratorSessionManager.PlotCleared += CurvesGeneratorOnCleared;
            AppSession.CurvesGeneratorSessionManager.Busy += CurvesGeneratorOnBusy;
            AppSession.CurvesGeneratorSessionManager.NotBusy += CurvesGeneratorOnNotBusy;
            AppSession.CurvesGeneratorSessionManager.EISPlotModeChanged += CurvesGeneratorOnPlotModeChanged;
            // A change of method rebuilds the plot-modes menu, because the available modes depend
            // on the current method.
            AppSession.CurvesGeneratorSessionManager.MethodChanged += () => ReloadPlotModesMenu();

            // Point selection events come from the manager's selection adapter rather than the
            // manager itself.
            AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.CurvePointSelected += CurvesGeneratorOnCurvePointSelected;
            AppSession.CurvesGeneratorSessionManager.SelectCurvePointOrLineAdapter.CurvePointDeSelected += CurvesGeneratorOnCurvePointDeSelected;

            // Peak-label events come from the peak adapter. The next statement casts that adapter
            // to the Android peak adapter type to reach PeakAnchorSelected, and that cast throws
            // if the adapter is any other type.
            AppSession.CurvesGeneratorSessionManager.PeakAdapter.PeakLabelSelected += CurvesGeneratorOnPeakLabelSelected;
            AppSession.CurvesGeneratorSessionManager.PeakAdapter.PeakLabelDeselected += CurvesGeneratorOnPeakLabelDeselected;
            ((PeakAndroidAdapter<PlotActivity>)(object)AppSession.CurvesGeneratorSessionManager.PeakAdapter).PeakAnchorSelected += CurvesGeneratorOnPeakAnchorSelected;

            TipsMenu = FindViewById<LinearLayout>(Resource.Id.tips_menu);
            // When tips are hidden, both alpha and visibility are cleared. This way the menu takes
            // no layout space and stays transparent even if its visibility is later restored
            // without touching alpha.
            if (AppSession.Settings.HideTips)
            {
                TipsMenu.Alpha = 0f;
                TipsMenu.Visibility = ViewStates.Gone;
            }
            TipsMenu.Touch += (object a, View.TouchEventArgs b) => { return; };

            BtnNextTip = FindViewById<Button>(Resource.Id.btn_next_tip);
            BtnNextTip.Touch += BtnNextTipOnTouch;

            BtnCloseTips = FindViewById<Button>(Resource.Id.btn_close_tips);
            BtnCloseTips.Touch += BtnCloseTipsOnTouch;

            TipText = FindViewById<TextView>(Resource.Id.tv_tips);
            // Shows the first entry, so TipsList must hold at least one tip when the activity is
            // created.
            TipText.Text = TipsList[0];

            BtnPlotSettings = FindViewById<LinearLayout>(Resource.Id.btn_plot_settings);
            BtnPlotSettings.Touch += BtnPlotSettingsOnTouch;

            PlotSettingsMenu = FindViewById<LinearLayout>(Resource.Id.plot_settings_menu);
            // The settings menu always starts hidden and transparent, whatever the saved
            // preferences are.
            PlotSettingsMenu.Alpha = 0f;
            PlotSettingsMenu.Visibility = ViewStates.Gone;
            PlotSettingsMenu.Touch += (object a, View.TouchEventArgs b) => { return; };

            PeakMenu = FindViewById<LinearLayout>(Resource.Id.peak_menu);
            PeakMenu.Alpha = 0f;
            PeakMenu.Visibility = ViewStates.Gone;
            PeakMenu.Touch += (object a, View.TouchEventArgs b) => { return; };

            TxtPeakMenuTitle = FindViewById<TextView>(Resource.Id.tv_peak_menu_title);

            BtnRescale = FindViewById<LinearLayout>(Resource.Id.btn_rescale);
            BtnRescale.Touch += BtnRescaleOnTouch;

            BtnDetectPeaks = FindViewById<Button>(Resource.Id.btn_detect_peaks);
            BtnDetectPeaks.Touch += BtnDetectPeaksOnTouch;

            BtnRemovePeaks = FindViewById<Button>(Resource.Id.btn_remove_peaks);
            BtnRemovePeaks.Touch += BtnRemovePeaksOnTouch;

            BtnPeaks = FindViewById<LinearLayout>(Resource.Id.btn_peaks);
            BtnPeaks.Touch += BtnPeaksOnTouch;

            BtnEISPlotModes = FindViewById<LinearLayout>(Resource.Id.btn_plot_modes);
            // The plot-modes button starts hidden. Nothing in this method shows it again.
            BtnEISPlotModes.Visibility = ViewStates.Gone;
            BtnEISPlotModes.Touch += BtnEISPlotModesOnTouch;

            EISPlotModesMenu = FindViewById<LinearLayout>(Resource.Id.plot_modes_menu);
            EISPlotModesMenu.Alpha = 0f;
            EISPlotModesMenu.Visibility = ViewStates.Gone;
            EISPlotModesMenu.Touch += (object a, View.TouchEventArgs b) => { return; };

            BtnCartesianMode = FindViewById<LinearLayout>(Resource.Id.btn_cartesian_plot);
            BtnCartesianMode.Visibility = ViewStates.Gone;
            BtnCartesianMode.Touch += BtnCartesianModeOnTouch;

            Cb_option_show_grid = FindViewById<CheckBox>(Resource.Id.cb_option_show_grid);
            // Each option box is given its initial value before its CheckedChange handler is
            // attached. This avoids running the handler, and rewriting settings, during setup.
            Cb_option_show_grid.Checked = CurveSettings.PlotSettings.ShowGrid;
            Cb_option_show_grid.CheckedChange += CbOptionShowGridOnCheckedChange;

            Cb_option_show_axes_origins = FindViewById<CheckBox>(Resource.Id.cb_option_show_axes_origins);
            Cb_option_show_axes_origins.Checked = CurveSettings.PlotSettings.ShowOrigins;
            Cb_option_show_axes_origins.CheckedChange += CbOptionShowAxesOriginsOnCheckedChange;

            Cb_option_curve_point_symbols = FindViewById<CheckBox>(Resource.Id.cb_option_curve_point_symbols);
            // Shown as checked only when symbols are enabled and the curve line is not hidden. If
            // either condition fails, the box starts unchecked.
            Cb_option_curve_point_symbols.Checked = CurveSettings.CurveSettings.ShowCurvePointSymbols && !CurveSettings.CurveSettings.HideCurveLine;
            Cb_option_curve_point_symbols.CheckedChange += CbOptionCurvePointSymbolsOnCheckedChange;

            Cb_option_invert_axes = FindViewById<CheckBox>(Resource.Id.cb_option_invert_axes);
            Cb_option_invert_axes.Checked = AppSession.Settings.InvertAxes;
            Cb_option_invert_axes.CheckedChange += CbOptionInvertAxesOnCheckedChange;

            Cb_option_smart_scale = FindViewById<CheckBox>(Resource.Id.cb_option_smart_scale);
            Cb_option_smart_scale.Checked = AppSession.CurvesGeneratorSessionManager.YAxisLeft.UseSmartScaling;
            Cb_option_smart_scale.CheckedChange += CbOptionSmartScaleOnCheckedChange;

            BtnPlotModeZZvsX = FindViewById<Button>(Resource.Id.btn_plot_mode_ZZvsX);
            BtnPlotModeZZvsX.Touch += BtnPlotModeZZvsXOnTouch;

            BtnPlotModeZPhasevsX = FindViewById<Button>(Resource.Id.btn_plot_mode_ZPhasevsX);
            BtnPlotModeZPhasevsX.Touch += BtnPlotModeZPhasevsXOnTouch;

            BtnPlotModeZvsZ = FindViewById<Button>(Resource.Id.btn_plot_mode_ZvsZ);
            BtnPlotModeZvsZ.Touch += BtnPlotModeZvsZOnTouch;

            BtnPlotModeLogZvsLogF = FindViewById<Button>(Resource.Id.btn_plot_mode_Log_ZvsLogF);
            BtnPlotModeLogZvsLogF.Touch += BtnPlotModeLogZvsLogFOnTouch;

            BtnPlotModeLogZPhasevsLogF = FindViewById<Button>(Resource.Id.btn_plot_mode_LogZPhasevsLogF);
            BtnPlotModeLogZPhasevsLogF.Touch += BtnPlotModeLogZPhasevsLogFOnTouch;

            BtnPlotModeYvsY = FindViewById<Button>(Resource.Id.btn_plot_mode_YvsY);
            BtnPlotModeYvsY.Touch += BtnPlotModeYvsYOnTouch;

            BtnPlotModeYYvsLogF = FindViewById<Button>(Resource.Id.btn_plot_mode_YYvsLogF);
            BtnPlotModeYYvsLogF.Touch += BtnPlotModeYYvsLogFOnTouch;

            BtnPlotModeLogYvsLogF = FindViewById<Button>(Resource.Id.btn_plot_mode_LogYvsLogF);
            BtnPlotModeLogYvsLogF.Touch += BtnPlotModeLogYvsLogFOnTouch;

            BtnPlotModeYYvsX = FindViewById<Button>(Resource.Id.btn_plot_mode_YYvsX);
            BtnPlotModeYYvsX.Touch += BtnPlotModeYYvsXOnTouch;

            BtnPlotModeYvsX = FindViewById<Button>(Resource.Id.btn_plot_mode_YvsX);
            BtnPlotModeYvsX.Touch += BtnPlotModeYvsXOnTouch;


            // Only alpha is set here, so the outer curves menu keeps the visibility given by the
            // layout.
            CurvesOuterContainer = FindViewById<FrameLayout>(Resource.Id.curves_menu);
            CurvesOuterContainer.Alpha = 0f;

            CurvesOuterContainerBackground = FindViewById<LinearLayout>(Resource.Id.curves_background_button);
            CurvesOuterContainerBackground.Alpha = 0f;
            // The background button starts both transparent and gone.
            CurvesOuterContainerBackground.Visibility = ViewStates.Gone;

            CurvesInnerContainer = FindViewById<LinearLayout>(Resource.Id.curves_inner_container);

            CurvesContainerScrollView = FindViewById<ScrollView>(Resource.Id.curves_inner_scroll_view);

            CurvesContainer = FindViewById<LinearLayout>(Resource.Id.curves_container);
            CurvesContainer.Visibility = ViewStates.Gone;

            CurveContainerBtnHolder = FindViewById<LinearLayout>(Resource.Id.curves_container_button_holder);


            // The same handler is attached to the background and to each nested container, so a
            // touch on any of these layers reaches CurvesContainerOnTouch.
            CurvesOuterContainerBackground.Touch += CurvesContainerOnTouch;
            CurvesInnerContainer.Touch += CurvesContainerOnTouch;
            CurvesContainerScrollView.Touch += CurvesContainerOnTouch;
            CurvesContainer.Touch += CurvesContainerOnTouch;

            // These buttons are wired directly and not stored, so no other code can reach them
            // through a field.
            FindViewById<Button>(Resource.Id.btn_assign_curves).Touch += ReAssignOnTouch;
            FindViewById<Button>(Resource.Id.btn_show_all).Touch += ShowAllOnTouch;
            FindViewById<Button>(Resource.Id.btn_hide_all).Touch += HideAllOnTouch;

            ProgressBar = FindViewById<ProgressBar>(Resource.Id.pb);
            // The progress bar starts hidden.
            ProgressBar.Visibility = ViewStates.Gone;

            PointClickedMenu = FindViewById<LinearLayout>(Resource.Id.point_clicked_menu);
            PointClickedMenu.Alpha = 0f;
            // The point, peak-label and peak-point menus all start transparent and gone. Each is
            // paired with its own set of navigation and close buttons.
            PointClickedMenu.Visibility = ViewStates.Gone;

            BtnPrevPoint = FindViewById<Button>(Resource.Id.btn_prev_point);
            BtnNextPoint = FindViewById<Button>(Resource.Id.btn_next_point);
            BtnDrawPeakBaseLine = FindViewById<Button>(Resource.Id.btn_draw_peak_base_line);
            BtnClosePointClickedMenu = FindViewById<Button>(Resource.Id.btn_close_point_clicked_menu);

            // These handlers move the selection between curve points or start a peak baseline from
            // the selected point.
            BtnPrevPoint.Touch += BtnSelectPreviousPointOnTouch;
            BtnNextPoint.Touch += BtnSelectNextPointOnTouch;
            BtnDrawPeakBaseLine.Touch += BtnDrawPeakBaseLineOnTouch;
            BtnClosePointClickedMenu.Touch += BtnClosePointClickedMenuOnTouch;


            PeakLabelClickedMenu = FindViewById<LinearLayout>(Resource.Id.peak_label_clicked_menu);
            PeakLabelClickedMenu.Alpha = 0f;
            PeakLabelClickedMenu.Visibility = ViewStates.Gone;

            BtnEditPeakLeft = FindViewById<Button>(Resource.Id.btn_edit_peak_left);
            BtnEditPeakRight = FindViewById<Button>(Resource.Id.btn_edit_peak_right);
            BtnRemovePeak = FindViewById<Button>(Resource.Id.btn_remove_peak);
            BtnClosePeakLabelClickedMenu = FindViewById<Button>(Resource.Id.btn_close_peak_label_clicked_menu);

            // The peak-label menu's buttons edit the left or right bound of a peak, remove it, or
            // close the menu.
            BtnEditPeakLeft.Touch += BtnEditPeakLeftOnTouch;
            BtnEditPeakRight.Touch += BtnEditPeakRightOnTouch;
            BtnRemovePeak.Touch += BtnRemovePeakOnTouch;
            BtnClosePeakLabelClickedMenu.Touch += BtnClosePeakLabelClickedMenuOnTouch;

            PeakPointSelectedMenu = FindViewById<LinearLayout>(Resource.Id.peak_point_clicked_menu);
            PeakPointSelectedMenu.Alpha = 0f;
            PeakPointSelectedMenu.Visibility = ViewStates.Gone;

            BtnPrevPeakPoint = FindViewById<Button>(Resource.Id.btn_prev_peak_point);
            BtnNextPeakPoint = FindViewById<Button>(Resource.Id.btn_next_peak_point);
            BtnNewPeakPoint = FindViewById<Button>(Resource.Id.btn_new_peak_point);
            BtnClosePeakPointSelectedMenu = FindViewById<Button>(Resource.Id.btn_close_peak_point_clicked_menu);

            // The peak-point menu's buttons step the selected peak point back or forward, add a
            // new one, or close the menu.
            BtnPrevPeakPoint.Touch += BtnPeakPointMovePreviousOnTouch;
            BtnNextPeakPoint.Touch += BtnPeakPointMoveNextOnTouch;
            BtnNewPeakPoint.Touch += BtnNewPeakPointOnTouch;
            BtnClosePeakPointSelectedMenu.Touch += BtnClosePeakPointSelectedMenuOnTouch;

            // Published only after all view fields above are assigned, so code that reaches the
            // activity through AppSession sees them populated.
            AppSession.PlotActivity = this;

            CalnoRen.CalbeNia.Plot.CurveSettings.PlotSettings.InvertAxesWhenPlottingIvsE = AppSession.Settings.InvertAxes;
            // Runs after the peak menu, its title and the peak buttons are assigned.
            UpdatePeakMenu();

            // Width is RightAxisOffsetInDIP minus one DPI-scaled unit, rounded to an int. For
            // example, 300 − 1 × 2.0 = 298.
            FindViewById<LinearLayout>(Resource.Id.plot_and_menu).LayoutParameters.Width =
                Convert.ToInt32(Math.Round(AppSession.CurvesGeneratorSessionManager.UIAdapter.RightAxisOffsetInDIP - 1 * AppSession.DPIScaleFactor));
        }
    }
}
