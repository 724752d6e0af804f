using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using CalnoRen.Core.Plot;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen.Plot.Tests
{
    /// <summary>The app's side of a plot screen: an activity holding the plot container and the outer container for labels.</summary>
    public class PlotHostActivity : Activity, IPlotActivity
    {
        public bool IgnorePeakSelected { get; set; }
        public int PeakPointEditPointSelectedIndex { get; set; }
        public FrameLayout PlotContainer, OuterContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OuterContainer = new FrameLayout(this);
            PlotContainer = new FrameLayout(this);
            OuterContainer.AddView(PlotContainer);
            SetContentView(OuterContainer);
        }
    }

    /// <summary>A session plot made as the app makes it (PlotProvider), laid out 600 x 400 at density 1.5 (scale 1).</summary>
    public sealed class PlotHost : IDisposable
    {
        public const int Width = 600, Height = 400;
        public readonly PlotHostActivity Activity;
        public readonly SessionManager Session = new SessionManager();
        public CurvesGeneratorSessionManager<CurvesGeneratorAndroidUIAdapter> Plot;

        public PlotHost(bool layout = true)
        {
            Activity = ActivityManager.Launch<PlotHostActivity>();
            MainThread.Invoke(() =>
            {
                Plot = PlotProvider.ProvideSessionManagerCurvesGenerator(Session, Activity, Activity.PlotContainer, Activity.OuterContainer, 1.5f);
                if (layout) Plot.UIAdapter.UIControl.Layout(0, 0, Width, Height);
            });
            Settle();
        }

        public CurvesGeneratorAndroidAdapterUIControl Control => Plot.UIAdapter.UIControl;

        /// <summary>Waits until the plot thread has nothing queued or running and the UI thread has shown the last frame.</summary>
        public void Settle()
        {
            var tm = Plot.UIAdapter.ThreadManager;
            var kinds = (enumThreadType[])Enum.GetValues(typeof(enumThreadType));
            var end = DateTime.UtcNow.AddSeconds(20);
            int quiet = 0;
            while (quiet < 3 && DateTime.UtcNow < end)
            {
                Thread.Sleep(120);
                bool busy;
                lock (tm.IsBusyLock) busy = tm.IsBusy;
                MainThread.WaitIdle();
                quiet = busy || kinds.Any(tm.IsThreadQueued) ? 0 : quiet + 1;
            }
        }

        /// <summary>What the screen shows now (the last posted frame).</summary>
        public List<Drawn> Screen => Control.ScreenBitmap?.Drawn.ToList() ?? new List<Drawn>();

        /// <summary>Line ends drawn on screen in the colour of the given curve.</summary>
        public List<PointF> CurvePoints(CurveWithSettings curve)
        {
            var colour = AndroidResources.CurveColors[curve.CurveColor];
            return Screen.Where(d => d.Kind == "line" && d.Color.ToArgb() == colour.ToArgb())
                         .SelectMany(d => new[] { new PointF(d.Coords[0], d.Coords[1]), new PointF(d.Coords[2], d.Coords[3]) }).ToList();
        }

        /// <summary>Where the plot puts a data point of the curve on screen (pixels; scale 1).</summary>
        public System.Drawing.PointF Expected(CurveWithSettings c, double x, double y)
        {
            var ui = Plot.UIAdapter;
            return PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(x, y, c.XAxis, c.YAxis, ui.Size, ui.LeftAxisOffset, ui.RightAxisOffset, ui.TopAxisOffset, ui.BottomAxisOffset);
        }

        /// <summary>Texts shown in views over the plot (peak and point labels).</summary>
        public List<string> LabelTexts()
        {
            var texts = new List<string>();
            void Walk(View v)
            {
                if (v.Visibility != ViewStates.Visible) return;
                if (v is TextView t) texts.Add(t.Text);
                if (v is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
            }
            MainThread.Invoke(() => Walk(Activity.OuterContainer));
            return texts;
        }

        /// <summary>A tap on the plot at a point given in plot pixels.</summary>
        public void Tap(float x, float y)
        {
            MainThread.Invoke(() => Control.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y)));
            Thread.Sleep(150);
            MainThread.Invoke(() => Control.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y)));
            Settle();
        }

        /// <summary>A measurement of a linear sweep with one curve E (V) / i (µA), holding the given points; more come through Add.</summary>
        public static (Measurement, Curve, DataArray, DataArray) Sweep(string title, double[] e, double[] i)
        {
            var x = new DataArray("E", new Volt(), DataArrayType.Potential);
            var y = new DataArray("i", new MicroAmpere(), DataArrayType.Current);
            var curve = new Curve(x, y, title, false);
            AddPoints(x, y, e, i);
            var m = new Measurement(new CalnoRen.Techniques.LinearSweep());
            m.AddCurves(new[] { curve });
            return (m, curve, x, y);
        }

        /// <summary>What a measurement does as the instrument sends points: append to both arrays, then announce them.</summary>
        public static void AddPoints(DataArray x, DataArray y, double[] e, double[] i)
        {
            x.AddRange(e);
            y.AddRange(i);
            x.OnNewDataAdded(e.Length);
            y.OnNewDataAdded(i.Length);
        }

        public void Dispose()
        {
            MainThread.Invoke(() => Activity.Finish());
            MainThread.WaitIdle();
        }
    }
}
