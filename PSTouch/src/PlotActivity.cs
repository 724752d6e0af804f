/*
 * Declares the state of the plot screen activity, which implements IPlotActivity. It holds
 * references to the views of each menu: tips, main, plot settings, EIS plot modes, peaks, curves,
 * point clicked, peak label clicked and peak point selected. Most menus also have a visibility
 * flag, and the class keeps touch, drag and peak editing state. The Activity attribute lists
 * orientation and screen size changes in ConfigurationChanges, so Android does not restart the
 * activity on rotation and lets the activity handle the change itself. No methods are declared
 * here, only fields and properties.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalnoRen.Core.Plot;
using System;
using System.Collections.Generic;
using CalnoRen.CalbeNia.Plot;
using Microsoft.AppCenter.Crashes;
using AlertDialog = Android.App.AlertDialog;
using Xamarin.Essentials;

namespace com.calnoren.pstouch
{
    [Activity(Label = "", MainLauncher = false, HardwareAccelerated = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public partial class PlotActivity : Activity, IPlotActivity{
		Orientation LastLoadedOrientation;
        ProgressBar ProgressBar;

		//Main Tips Menu
		public bool TipsMenuVisible = false;
		public CheckBox CbShowTips;
		public Button BtnNextTip;
		public Button BtnCloseTips;
		public LinearLayout TipsMenu;
		public TextView TipText;
		public int CurrentTipIndex = 0;
		public List<string> TipsList;

		//Main Menu
		public LinearLayout BtnRescale;
		public LinearLayout BtnPeaks;
		public LinearLayout BtnPlotSettings;
		public LinearLayout BtnEISPlotModes;
		public LinearLayout BtnCartesianMode;

		//Plot Settings Menu
		public bool PlotSettingsMenuVisible = false;
		public LinearLayout PlotSettingsMenu;
		public CheckBox Cb_option_show_grid;
		public CheckBox Cb_option_show_axes_origins;
		public CheckBox Cb_option_curve_point_symbols;
		public CheckBox Cb_option_invert_axes;
		public CheckBox Cb_option_smart_scale;

		//EIS Plot Modes Menu
		public bool EISPlotModesMenuVisible = false;
		public LinearLayout EISPlotModesMenu;
		public Button BtnPlotModeZZvsX;
		public Button BtnPlotModeZPhasevsX;
		public Button BtnPlotModeZvsZ;
		public Button BtnPlotModeLogZvsLogF;
		public Button BtnPlotModeLogZPhasevsLogF;
		public Button BtnPlotModeYvsY;
		public Button BtnPlotModeYYvsLogF;
		public Button BtnPlotModeLogYvsLogF;
		public Button BtnPlotModeYYvsX;
		public Button BtnPlotModeYvsX;

		//Peak Menu
		public bool PeakMenuVisible = false;
		public LinearLayout PeakMenu;
        public TextView TxtPeakMenuTitle;
        public Button BtnDetectPeaks;
		public Button BtnRemovePeaks;

        //Curves menu
        public int PeakPointEditPointSelectedIndex { get => _PeakPointEditPointSelectedIndex; set => _PeakPointEditPointSelectedIndex = value; }
        /// <summary>
        /// Backing field for PeakPointEditPointSelectedIndex. The property reads and writes it with
        /// no range check, so any int is accepted, negative values included.
        /// </summary>
        private int _PeakPointEditPointSelectedIndex;

        bool CurvesMenuExpanded = false;
		FrameLayout CurvesOuterContainer;
		LinearLayout CurvesOuterContainerBackground;
        LinearLayout CurvesInnerContainer;
		ScrollView CurvesContainerScrollView;
		LinearLayout CurvesContainer;
		LinearLayout CurveContainerBtnHolder;
		/// <summary>
		/// One row layout and its text per curve; keys are unique, so a curve can have only one
		/// row.
		/// </summary>
		public Dictionary<CurveWithSettings, Tuple<LinearLayout,TextView>> CurvesAndRows = new Dictionary<CurveWithSettings, Tuple<LinearLayout, TextView>>();
        /// <summary>
        /// Keyed by curve in the same way as CurvesAndRows, so each curve can map to at most one
        /// icon layout. Adding an existing key again throws instead of adding a second entry.
        /// </summary>
        Dictionary<CurveWithSettings, LinearLayout> CurveIcons = new Dictionary<CurveWithSettings, LinearLayout>();
        int CurvesContainerExpandedWidth = 0;
        /// <summary>
        /// Starts at the origin (0, 0) until a touch location is stored.
        /// </summary>
        PointF LastTouchLocation = new PointF(0f,0f);
		bool IsDrag = false;
		int DragThreshHold = 10;
		/// <summary>
		/// A DateTime field left unassigned holds DateTime.MinValue. Any elapsed time measured from
		/// it before a first touch is therefore very large.
		/// </summary>
		DateTime CurvesRowContainerLastTimeTouched;
		bool LongPressed = false;
		int CurvesRowContainerLongPressThreshHold = 1;
		bool ShowAllToggle = false;

        //Point Clicked Menu
        bool PointClickedMenuVisible = false;
        LinearLayout PointClickedMenu;
        Button BtnPrevPoint;
        Button BtnNextPoint;
        Button BtnDrawPeakBaseLine;
        Button BtnClosePointClickedMenu;

        //Peak Label Clicked Menu
        bool PeakLabelClickedMenuVisible = false;
        LinearLayout PeakLabelClickedMenu;
        Button BtnEditPeakLeft;
        Button BtnEditPeakRight;
        Button BtnRemovePeak;
        Button BtnClosePeakLabelClickedMenu;

        //Peak Point Selected Menu
        bool PeakPointClickedMenuVisible = false;
        LinearLayout PeakPointSelectedMenu;
        Button BtnPrevPeakPoint;
        Button BtnNextPeakPoint;
        Button BtnNewPeakPoint;
        Button BtnClosePeakPointSelectedMenu;

        //Peak Point Editor
        bool DrawingPeakBaseLine = false;
        bool MovingPeak = false;
        PeakWithSettings PeakToRemove;
        /// <summary>
        /// Starts at -1, which lies outside every zero-based index range, so it cannot be mistaken
        /// for a real point position.
        /// </summary>
        int DrawPeakBaseLineOriginPointSelectedIndex = -1;
        bool ShowPeakPointClickedMenuInsteadOfPeakClickedMenu = false;

		/// <summary>
		/// Defaults to false, so a resume does not trigger a redraw unless this is set first.
		/// </summary>
		public bool RedrawOnResume;

		bool checkedChangeCausedByDenial = false;

        int RemoveCurveClickCount = 0;
        /// <summary>
        /// Like CurvesRowContainerLastTimeTouched, this holds DateTime.MinValue until the first
        /// assignment.
        /// </summary>
        DateTime TimeLastRemoveCurveClick;

        bool CurveEyeIconLastVisibilityState = false;

        /// <summary>
        /// An auto-property with no backing logic; it starts as false.
        /// </summary>
        public bool IgnorePeakSelected { get; set; }
    }
}
