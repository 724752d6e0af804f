/*
 * Builds plot generators for Android screens and puts each one on screen. Every factory method
 * first scales the shared paint resources to the screen density. It then builds a generator around
 * a new Android UI adapter, initializes the adapter with that generator, attaches a touch listener
 * to the adapter's view and adds the view to the given container. The density factor is static
 * state shared by all factories, and the fonts and pens are scaled only on the first call, using
 * that call's factor. PlotSettingsAndroid holds fixed axis offsets as public static fields.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using CalnoRen.Core.Plot;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot.UIAdapters;

namespace CalnoRen.CalbeNia.Plot
{
    public class PlotProvider
    {
        /// <summary>
        /// Set after the shared paints have been scaled, so later calls skip that step; scaling
        /// again would compound the sizes (factor 2 twice gives 4).
        /// </summary>
        private static bool TextSizesAdjusted;
        /// <summary>
        /// Factor from the most recent SetDPI call, which is passed to each new adapter; the paints
        /// keep the factor from the first call.
        /// </summary>
        private static float DPIScaleFactor;

        /// <summary>
        /// Any adapter argument left null is replaced by the Android default, and the default peak
        /// and label adapters draw into plotContainerOuter rather than plotContainer.
        /// </summary>
        public static CurvesGeneratorSessionManager<CurvesGeneratorAndroidUIAdapter> ProvideSessionManagerCurvesGenerator<T>(SessionManager sm, T activity, ViewGroup plotContainer, ViewGroup plotContainerOuter, float screenDensity, PlotOnTouchListenerBase onTouchListener = null, ISelectCurvePointOrLineAdapter<CurvesGeneratorAndroidUIAdapter> selectCurvePointOrLineAdapter = null, IPeakAdapter<CurvesGeneratorAndroidUIAdapter> peakAdapter = null, ICurvePointLabelAdapter<CurvesGeneratorAndroidUIAdapter> curvePointLabelAdapter = null) where T : Activity, IPlotActivity
        {
            // SetDPI must run before the adapter is constructed, because the adapter receives
            // DPIScaleFactor.
            SetDPI(screenDensity);
            var curvesGeneratorSessionManager = new CurvesGeneratorSessionManager<CurvesGeneratorAndroidUIAdapter>(sm,
                                                                                                        new CurvesGeneratorAndroidUIAdapter(activity, DPIScaleFactor),
                                                                                                        true,
                                                                                                        selectCurvePointOrLineAdapter ?? new SelectCurvePointOrLineAndroidAdapter<CurvesGeneratorAndroidUIAdapter>(),
                                                                                                        peakAdapter ?? new PeakAndroidAdapter<T>(plotContainerOuter, activity, DPIScaleFactor),
                                                                                                        curvePointLabelAdapter ?? new CurvePointLabelAndroidAdapter(plotContainerOuter, activity, DPIScaleFactor));
            // The adapter is initialized with its generator before UIControl is read below for the
            // listener and the container.
            curvesGeneratorSessionManager.UIAdapter.Init(curvesGeneratorSessionManager);
            // A listener supplied by the caller is used as given; otherwise a default listener
            // bound to the activity is created.
            PlotOnTouchListenerBase plotOnTouchListenerBase = onTouchListener ?? new PlotOnTouchListenerBase(activity);
            plotOnTouchListenerBase.Init(curvesGeneratorSessionManager.UIAdapter.UIControl);
            curvesGeneratorSessionManager.UIAdapter.UIControl.SetOnTouchListener(plotOnTouchListenerBase);
            // Adding the view here puts the plot on screen; an Android view can have only one
            // parent, so callers must not add it to another container.
            plotContainer.AddView(curvesGeneratorSessionManager.UIAdapter.UIControl);
            return curvesGeneratorSessionManager;
        }
        /// <summary>
        /// Same steps as the session-manager variant, but the generator is built without a
        /// SessionManager.
        /// </summary>
        public static CurvesGenerator<CurvesGeneratorAndroidUIAdapter> ProvideCurvesGenerator<T>(T activity, ViewGroup plotContainer, ViewGroup plotContainerOuter, float screenDensity, PlotOnTouchListenerBase onTouchListener = null, ISelectCurvePointOrLineAdapter<CurvesGeneratorAndroidUIAdapter> selectCurvePointOrLineAdapter = null, IPeakAdapter<CurvesGeneratorAndroidUIAdapter> peakAdapter = null, ICurvePointLabelAdapter<CurvesGeneratorAndroidUIAdapter> curvePointLabelAdapter = null) where T : Activity, IPlotActivity
        {
            SetDPI(screenDensity);
            var curvesGenerator = new CurvesGenerator<CurvesGeneratorAndroidUIAdapter>(new CurvesGeneratorAndroidUIAdapter(activity, DPIScaleFactor),
                                                                                      true,
                                                                                                        selectCurvePointOrLineAdapter ?? new SelectCurvePointOrLineAndroidAdapter<CurvesGeneratorAndroidUIAdapter>(),
                                                                                                        peakAdapter ?? new PeakAndroidAdapter<T>(plotContainerOuter, activity, DPIScaleFactor),
                                                                                                        curvePointLabelAdapter ?? new CurvePointLabelAndroidAdapter(plotContainerOuter, activity, DPIScaleFactor));
            curvesGenerator.UIAdapter.Init(curvesGenerator);
            PlotOnTouchListenerBase plotOnTouchListenerBase = onTouchListener ?? new PlotOnTouchListenerBase(activity);
            plotOnTouchListenerBase.Init(curvesGenerator.UIAdapter.UIControl);
            curvesGenerator.UIAdapter.UIControl.SetOnTouchListener(plotOnTouchListenerBase);
            plotContainer.AddView(curvesGenerator.UIAdapter.UIControl);
            return curvesGenerator;
        }

        /// <summary>
        /// Minimal variant: it passes null for all three adapters instead of creating the Android
        /// defaults.
        /// </summary>
        public static CurvesGenerator<CurvesGeneratorAndroidUIAdapter> ProvideCurvesGenerator(Activity activity, ViewGroup plotContainer, float screenDensity, PlotOnTouchListenerBase onTouchListener = null)
        {
            SetDPI(screenDensity);
            var curvesGenerator = new CurvesGenerator<CurvesGeneratorAndroidUIAdapter>(new CurvesGeneratorAndroidUIAdapter(activity, DPIScaleFactor), true, null, null, null);
            curvesGenerator.UIAdapter.Init(curvesGenerator);
            PlotOnTouchListenerBase plotOnTouchListenerBase = onTouchListener ?? new PlotOnTouchListenerBase(activity);
            plotOnTouchListenerBase.Init(curvesGenerator.UIAdapter.UIControl);
            curvesGenerator.UIAdapter.UIControl.SetOnTouchListener(plotOnTouchListenerBase);
            plotContainer.AddView(curvesGenerator.UIAdapter.UIControl);
            return curvesGenerator;
        }

        /// <summary>
        /// The PlotGenerator variant hands Init a new UIControl built around the adapter, and it
        /// can skip touch handling.
        /// </summary>
        public static PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator> ProvidePlotGenerator(Activity activity, ViewGroup plotContainer, float screenDensity, PlotOnTouchListenerBase onTouchListener = null, bool disableTouch = false)
        {
            SetDPI(screenDensity);
            var plotGenerator = new PlotGenerator<PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>, IPlotGenerator>(new PlotGeneratorAndroidUIAdapter<PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>, IPlotGenerator>(activity, DPIScaleFactor), true);
            plotGenerator.UIAdapter.Init(plotGenerator, new PlotGeneratorAndroidAdapterUIControl<IPlotGeneratorAndroidUIAdapter>(plotGenerator.UIAdapter));
            // When disableTouch is true, no listener is attached and onTouchListener is ignored.
            if (!disableTouch)
            {
                PlotOnTouchListenerBase plotOnTouchListenerBase = onTouchListener ?? new PlotOnTouchListenerBase(activity);
                plotOnTouchListenerBase.Init(plotGenerator.UIAdapter.UIControl);
                plotGenerator.UIAdapter.UIControl.SetOnTouchListener(plotOnTouchListenerBase);
            }
            plotContainer.AddView(plotGenerator.UIAdapter.UIControl);
            return plotGenerator;
        }

        /// <summary>
        /// Divides the density by 1.5 and keeps the result at 1 or more. For example, density 3.0
        /// gives 2.0, density 1.5 gives 1.0, and density 1.0 gives 0.667, which is raised to 1, so
        /// sizes are never shrunk.
        /// </summary>
        private static void SetDPI(float density)
        {
            DPIScaleFactor = density / (float)1.5;
            if (DPIScaleFactor < 1)
            {
                DPIScaleFactor = 1;
            }
            // Runs only once across all factories; later calls with another density change
            // DPIScaleFactor but leave the paint sizes as they are.
            if (!TextSizesAdjusted)
            {
                foreach (Paint paint in AndroidResources.CurveFonts.Values)
                {
                    paint.TextSize *= DPIScaleFactor;
                }
                foreach (Paint paint in AndroidResources.CurvePens.Values)
                {
                    paint.StrokeWidth *= DPIScaleFactor;
                }

                foreach (Paint paint in AndroidResources.PlotFonts.Values)
                {
                    paint.TextSize *= DPIScaleFactor;
                }
                foreach (Paint paint in AndroidResources.PlotPens.Values)
                {
                    paint.StrokeWidth *= DPIScaleFactor;
                }
                TextSizesAdjusted = true;
            }
        }

    }

    /// <summary>
    /// Public mutable fields, so a change made here applies to every plot that reads them; the left
    /// offset has separate portrait and landscape values.
    /// </summary>
    public static class PlotSettingsAndroid
    {
        public static int TopAxisOffset = 20;
        public static int BottomAxisOffset = 50;
        public static int LeftAxisOffsetPortrait = 110;
        public static int LeftAxisOffsetLandScape = 175;
        public static int RightAxisOffset = 20;
    }
}
