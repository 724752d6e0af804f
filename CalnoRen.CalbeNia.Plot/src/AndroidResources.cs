/*
 * Builds the Android paints and colours the plot draws with, turning font, pen and colour settings
 * into Android graphics types and publishing them in static dictionaries keyed by enum values. The
 * static constructor runs before the first access to any member. It reads the settings classes,
 * converts each settings colour through its packed ARGB value, parses some colours from
 * hexadecimal Configuration strings, and adds one entry per key. Drawing code then reads the
 * dictionaries by key. Because they hold the stored Paint instances themselves, all readers share
 * one object per key, and a change made through a lookup is seen by every later lookup.
 */
using Android.Graphics;

using CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UXElements;
using CalnoRen.CalbeNia.Plot.Wrappers;


using System;
using System.Collections.Generic;

namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Has no instance state; every member is static, so the tables are shared by all code that
    /// reads them.
    /// </summary>
    public static class AndroidResources
    {
        /// <summary>
        /// Plot-wide line paints keyed by the PlotPens enum, with six entries after initialisation.
        /// The field and its entries are public and writable, so code outside this class can change
        /// them after the constructor has run.
        /// </summary>
        public static Dictionary<PlotPens, Paint> PlotPens = new Dictionary<PlotPens, Paint>();
        /// <summary>
        /// Holds three curve pens: curve lines, level lines and the polygon pen.
        /// </summary>
        public static Dictionary<CurvePens, Paint> CurvePens = new Dictionary<CurvePens, Paint>();

        /// <summary>
        /// Holds four text paints. The active and inactive axis label paints are separate objects
        /// built from separate settings, so restyling one leaves the other alone.
        /// </summary>
        public static Dictionary<PlotFonts, Paint> PlotFonts = new Dictionary<PlotFonts, Paint>();
        /// <summary>
        /// Holds two text paints for curves: the title and the peak label.
        /// </summary>
        public static Dictionary<CurveFonts, Paint> CurveFonts = new Dictionary<CurveFonts, Paint>();

        /// <summary>
        /// Android Color is a value type, so a lookup here returns a copy, unlike the Paint
        /// dictionaries. Nine plot colours are stored.
        /// </summary>
        public static Dictionary<PlotColors, Color> PlotColors = new Dictionary<PlotColors, Color>();
        /// <summary>
        /// Holds 21 entries: four marker and label colours, then a palette of 16 named curve
        /// colours plus Black.
        /// </summary>
        public static Dictionary<CurveColors, Color> CurveColors = new Dictionary<CurveColors, Color>();

        /// <summary>
        /// Is visible only inside this assembly. Its single entry pairs the background gradient
        /// from the settings with a null Paint, so any reader must expect null in the second slot.
        /// </summary>
        internal static Dictionary<PlotGradients, Tuple<GradientWrapper, Paint>> Gradients = new Dictionary<PlotGradients, Tuple<GradientWrapper, Paint>>();

        /// <summary>
        /// Runs once, on first use of any member, and fills every dictionary; each key is added
        /// once, so a second Add for the same key would throw and leave the type unusable.
        /// </summary>
        static AndroidResources()
        {
            //plot
            Paint defFontpaint = new Paint() { AntiAlias = true };
            // Fill style paints glyphs solid rather than as outlines; the other font paints below
            // use the same style.
            defFontpaint.SetStyle(Paint.Style.Fill);

            // Text size and colour are copied from the settings here, so changing a settings font
            // after this runs does not reach the shared paints.
            defFontpaint.TextSize = PlotSettings.DefaultFont.Size;
            // Android Color takes a packed ARGB int, so ToArgb carries the alpha channel across
            // unchanged.
            defFontpaint.Color = new Color(PlotSettings.DefaultFont.Color.ToArgb());
            // With Left alignment, the x passed to a text draw call is the left edge of the text,
            // so callers that centre or right-align labels must measure and offset themselves.
            defFontpaint.TextAlign = Paint.Align.Left;
            // Only bold is carried over; a non-bold font keeps the paint's default typeface.
            if (PlotSettings.DefaultFont.Bold)
            {
                defFontpaint.SetTypeface(Typeface.DefaultBold);
            }

            //axis labels font
            Paint axisLabelsFontpaint = new Paint();
            // Uses the same recipe as the default font paint, but from its own setting. Setting
            // AntiAlias after construction has the same effect as the object initializer used
            // above.
            axisLabelsFontpaint.SetStyle(Paint.Style.Fill);
            axisLabelsFontpaint.AntiAlias = true;
            // Android's TextSize is in pixels and the setting is copied without density scaling,
            // so a size of 12 gives 12-pixel text on every screen.
            axisLabelsFontpaint.TextSize = PlotSettings.AxisLabelsFont.Size;
            axisLabelsFontpaint.Color = new Color(PlotSettings.AxisLabelsFont.Color.ToArgb());
            axisLabelsFontpaint.TextAlign = Paint.Align.Left;
            if (PlotSettings.AxisLabelsFont.Bold)
            {
                axisLabelsFontpaint.SetTypeface(Typeface.DefaultBold);
            }

            //active axislabels font
            Paint activeAxisLabelsFontpaint = new Paint();
            // The paint for highlighted axis labels, kept apart from the normal axis label paint
            // so the two can differ in size, colour or weight.
            activeAxisLabelsFontpaint.SetStyle(Paint.Style.Fill);
            activeAxisLabelsFontpaint.AntiAlias = true;
            activeAxisLabelsFontpaint.TextSize = PlotSettings.AxisLabelsFontActive.Size;
            activeAxisLabelsFontpaint.Color = new Color(PlotSettings.AxisLabelsFontActive.Color.ToArgb());
            activeAxisLabelsFontpaint.TextAlign = Paint.Align.Left;
            if (PlotSettings.AxisLabelsFontActive.Bold)
            {
                activeAxisLabelsFontpaint.SetTypeface(Typeface.DefaultBold);
            }

            //axis values font
            Paint axisValuesFontpaint = new Paint();
            // The paint for axis tick values, built the same way from its own setting.
            axisValuesFontpaint.SetStyle(Paint.Style.Fill);
            axisValuesFontpaint.AntiAlias = true;
            axisValuesFontpaint.TextSize = PlotSettings.AxisValuesFont.Size;
            axisValuesFontpaint.Color = new Color(PlotSettings.AxisValuesFont.Color.ToArgb());
            axisValuesFontpaint.TextAlign = Paint.Align.Left;
            if (PlotSettings.AxisValuesFont.Bold)
            {
                axisValuesFontpaint.SetTypeface(Typeface.DefaultBold);
            }

            //curve        
            Paint titleFontpaint = new Paint();
            // Curve fonts come from the CurveSettings class rather than PlotSettings; otherwise
            // the recipe matches the plot fonts.
            titleFontpaint.SetStyle(Paint.Style.Fill);
            titleFontpaint.AntiAlias = true;
            titleFontpaint.TextSize = CurveSettings.CurveSettings.TitleFont.Size;
            titleFontpaint.Color = new Color(CurveSettings.CurveSettings.TitleFont.Color.ToArgb());
            titleFontpaint.TextAlign = Paint.Align.Left;
            if (CurveSettings.CurveSettings.TitleFont.Bold)
            {
                titleFontpaint.SetTypeface(Typeface.DefaultBold);
            }

            // This paint's colour comes from PeakLabelFont.Color, not from the separate
            // PeakLabelFrontColor stored in CurveColors below, so the two can hold different
            // values.
            Paint peakLabelpaint = new Paint();
            peakLabelpaint.SetStyle(Paint.Style.Fill);
            peakLabelpaint.AntiAlias = true;
            peakLabelpaint.TextSize = CurveSettings.CurveSettings.PeakLabelFont.Size;
            peakLabelpaint.Color = new Color(CurveSettings.CurveSettings.PeakLabelFont.Color.ToArgb());
            peakLabelpaint.TextAlign = Paint.Align.Left;
            if (CurveSettings.CurveSettings.PeakLabelFont.Bold)
            {
                peakLabelpaint.SetTypeface(Typeface.DefaultBold);
            }

            // Font paints are stored only after all of them are configured, so callers never see a
            // half-built paint.
            PlotFonts.Add(CurveSettings.PlotFonts.Default, defFontpaint);
            // The CurveSettings prefix names the enum type. Inside this class, the bare name
            // PlotFonts binds to the dictionary field of the same name.
            PlotFonts.Add(CurveSettings.PlotFonts.AxisLabelsFont, axisLabelsFontpaint);
            PlotFonts.Add(CurveSettings.PlotFonts.AxisLabelsFontActive, activeAxisLabelsFontpaint);
            PlotFonts.Add(CurveSettings.PlotFonts.AxisValuesFont, axisValuesFontpaint);

            CurveFonts.Add(CurveSettings.CurveFonts.TitleFont, titleFontpaint);
            CurveFonts.Add(CurveSettings.CurveFonts.PeakLabelFont, peakLabelpaint);

            // pens
            Paint publicPendef = PlotSettings.DefaultPen.CreateAndroidPen();
            // Each CreateAndroidPen call yields its own Paint, so every pen key gets a separate
            // object even where two settings look alike.
            Paint publicPenZoom = PlotSettings.PenZoomBox.CreateAndroidPen();
            Paint penSelectionLine = PlotSettings.PenSelectionLine.CreateAndroidPen();
            Paint penGridLine = PlotSettings.PenGridLine.CreateAndroidPen();
            Paint penGridLineSecondaryAxis = PlotSettings.PenGridLineSecondaryAxis.CreateAndroidPen();
            Paint tickersPen = PlotSettings.PenTickerLine.CreateAndroidPen();
            // The ticker pen's colour from its settings is replaced here by the colour parsed from
            // the Configuration hex strings, the same components used for the default colour
            // below.
            tickersPen.Color = Color.Argb(Convert.ToInt32(Configuration.AlphaHex, 16), Convert.ToInt32(Configuration.DefaultComponentHex, 16), Convert.ToInt32(Configuration.DefaultComponentHex, 16), Convert.ToInt32(Configuration.DefaultComponentHex, 16));

            // The curve pen is built from settings first; its width is then replaced before it is
            // stored.
            Paint curveLines = CurveSettings.CurveSettings.CurvePen.CreateAndroidPen();
            // The width from the curve pen settings is overridden, so every curve line is drawn
            // 1.5 pixels wide whatever the settings give.
            curveLines.StrokeWidth = 1.5f;

            // The level-line and polygon pens are stored exactly as CreateAndroidPen returns them,
            // with no overrides.
            Paint levelLines = CurveSettings.CurveSettings.PenLevelLines.CreateAndroidPen();
            Paint polygonPen = CurveSettings.CurveSettings.FilledPolygonPen.CreateAndroidPen();

            // The pens are added only after the ticker colour and curve width overrides, so the
            // stored paints already carry them.
            PlotPens.Add(CurveSettings.PlotPens.Default, publicPendef);
            PlotPens.Add(CurveSettings.PlotPens.PenZoomBox, publicPenZoom);
            PlotPens.Add(CurveSettings.PlotPens.PenSelectionLine, penSelectionLine);
            PlotPens.Add(CurveSettings.PlotPens.PenGridLine, penGridLine);
            PlotPens.Add(CurveSettings.PlotPens.PenGridLineSecondaryAxis, penGridLineSecondaryAxis);
            PlotPens.Add(CurveSettings.PlotPens.PenTickerLine, tickersPen);

            CurvePens.Add(CurveSettings.CurvePens.PenCurveLines, curveLines);
            CurvePens.Add(CurveSettings.CurvePens.PenLevelLines, levelLines);
            CurvePens.Add(CurveSettings.CurvePens.PolygonPen, polygonPen);

            // colors
            var defaultColor = Color.Argb(Convert.ToInt32(Configuration.AlphaHex, 16), Convert.ToInt32(Configuration.DefaultComponentHex, 16), Convert.ToInt32(Configuration.DefaultComponentHex, 16), Convert.ToInt32(Configuration.DefaultComponentHex, 16));

            // Red and blue share one hex value, so the background always has equal red and blue
            // components.
            Color backgroundColor = Color.Argb(Convert.ToInt32(Configuration.AlphaHex, 16), Convert.ToInt32(Configuration.BackgroundRedBlueHex, 16), Convert.ToInt32(Configuration.BackgroundGreenHex, 16), Convert.ToInt32(Configuration.BackgroundRedBlueHex, 16));

            // Each System.Drawing colour goes through ToArgb, so alpha is kept along with the RGB
            // components.
            Color activeAxisLabelsColor = new Color(PlotSettings.ActiveAxisLabelColor.ToArgb());
            // The inactive label colour is converted like the active one. Switching a label
            // between the two is a matter of which key the drawing code reads.
            Color inActiveAxisLabelsColor = new Color(PlotSettings.InActiveAxisLabelColor.ToArgb());

            // ToArgb packs alpha into the top byte. A setting with alpha 128 and pure red gives
            // 0x80FF0000, and the Android colour receives that same value.
            Color warningColor = new Color(PlotSettings.WarningColor.ToArgb());
            Color showOriginColor = new Color(PlotSettings.ShowOriginsColor.ToArgb());

            // The two gradient colours are stored as plain colours. The Gradients entry below
            // takes its wrapper from PenBackgroundGradient, not from these values.
            Color gradientcolor1 = new Color(PlotSettings.GradientColor1.ToArgb());
            Color gradientcolor2 = new Color(PlotSettings.GradientColor2.ToArgb());

            Color gridLineColor = new Color(PlotSettings.GridLineColor.ToArgb());

            // The local name differs from its key; it is stored under PeakSearchWindowColor.
            Color powerSearchWindowColor = new Color(CurveSettings.CurveSettings.PeakSearchWindowColor.ToArgb());
            Color limiValueColor = new Color(CurveSettings.CurveSettings.LimitValueColor.ToArgb());

            Color peakLabelColor = new Color(CurveSettings.CurveSettings.PeakLabelFrontColor.ToArgb());

            Color markerBackColor = new Color(CurveSettings.CurveSettings.MarkerBackColor.ToArgb());

            Color curveBlue = new Color(CurveSettings.CurveSettings.CurveBlue.ToArgb());
            Color curveRed = new Color(CurveSettings.CurveSettings.CurveRed.ToArgb());
            Color curveGreen = new Color(CurveSettings.CurveSettings.CurveGreen.ToArgb());
            Color curveOrange = new Color(CurveSettings.CurveSettings.CurveOrange.ToArgb());
            Color curvePurple = new Color(CurveSettings.CurveSettings.CurvePurple.ToArgb());
            Color curveDarkblue = new Color(CurveSettings.CurveSettings.CurveDarkBlue.ToArgb());
            Color curveOrangeRed = new Color(CurveSettings.CurveSettings.CurveOrangeRed.ToArgb());
            Color curveDarkKhaki = new Color(CurveSettings.CurveSettings.CurveDarkKhaki.ToArgb());
            Color curveDarkOliveGreen = new Color(CurveSettings.CurveSettings.CurveDarkOliveGreen.ToArgb());
            Color curveTeal = new Color(CurveSettings.CurveSettings.CurveTeal.ToArgb());
            Color curveDarkOrchid = new Color(CurveSettings.CurveSettings.CurveDarkOrchid.ToArgb());
            Color curveDeepSkyBlue = new Color(CurveSettings.CurveSettings.CurveDeepSkyBlue.ToArgb());
            Color curveDarkSalmon = new Color(CurveSettings.CurveSettings.CurveDarkSalmon.ToArgb());
            Color curveDarkSeaGreen = new Color(CurveSettings.CurveSettings.CurveDarkSeaGreen.ToArgb());
            Color curveDeepPink = new Color(CurveSettings.CurveSettings.CurveDeepPink.ToArgb());
            Color curveFirebrick = new Color(CurveSettings.CurveSettings.CurveFirebrick.ToArgb());
            Color Black = new Color(CurveSettings.CurveSettings.Black.ToArgb());

            // Every colour key is stored once; a lookup of a key that is not added here throws,
            // since the dictionaries are read by key.
            PlotColors.Add(CurveSettings.PlotColors.Default, defaultColor);
            // The background combines the shared alpha with the red/blue and green hex strings
            // parsed above. A string that is not valid hexadecimal makes Convert.ToInt32 throw
            // inside the static constructor.
            PlotColors.Add(CurveSettings.PlotColors.BackgroundColor, backgroundColor);
            PlotColors.Add(CurveSettings.PlotColors.ActiveAxisLabelColor, activeAxisLabelsColor);
            PlotColors.Add(CurveSettings.PlotColors.InActiveAxisLabelColor, inActiveAxisLabelsColor);
            PlotColors.Add(CurveSettings.PlotColors.WarningColor, warningColor);
            PlotColors.Add(CurveSettings.PlotColors.ShowOriginsColor, showOriginColor);
            PlotColors.Add(CurveSettings.PlotColors.GradientColor1, gradientcolor1);
            PlotColors.Add(CurveSettings.PlotColors.GradientColor2, gradientcolor2);
            PlotColors.Add(CurveSettings.PlotColors.GridLineColor, gridLineColor);

            // The first four curve colours are marker and label colours; the palette follows.
            CurveColors.Add(CurveSettings.CurveColors.PeakSearchWindowColor, powerSearchWindowColor);
            CurveColors.Add(CurveSettings.CurveColors.LimitValueColor, limiValueColor);
            CurveColors.Add(CurveSettings.CurveColors.PeakLabelFrontColor, peakLabelColor);
            CurveColors.Add(CurveSettings.CurveColors.MarkerBackColor, markerBackColor);

            // Dictionary order is not part of its contract, so these Adds define which palette
            // colours exist, not a sequence to cycle through.
            CurveColors.Add(CurveSettings.CurveColors.CurveBlue, curveBlue);
            CurveColors.Add(CurveSettings.CurveColors.CurveRed, curveRed);
            CurveColors.Add(CurveSettings.CurveColors.CurveGreen, curveGreen);
            CurveColors.Add(CurveSettings.CurveColors.CurveOrange, curveOrange);
            CurveColors.Add(CurveSettings.CurveColors.CurvePurple, curvePurple);
            CurveColors.Add(CurveSettings.CurveColors.CurveDarkBlue, curveDarkblue);
            CurveColors.Add(CurveSettings.CurveColors.CurveOrangeRed, curveOrangeRed);
            CurveColors.Add(CurveSettings.CurveColors.CurveDarkKhaki, curveDarkKhaki);
            CurveColors.Add(CurveSettings.CurveColors.CurveDarkOliveGreen, curveDarkOliveGreen);
            CurveColors.Add(CurveSettings.CurveColors.CurveTeal, curveTeal);
            CurveColors.Add(CurveSettings.CurveColors.CurveDarkOrchid, curveDarkOrchid);
            CurveColors.Add(CurveSettings.CurveColors.CurveDeepSkyBlue, curveDeepSkyBlue);
            CurveColors.Add(CurveSettings.CurveColors.CurveDarkSalmon, curveDarkSalmon);
            CurveColors.Add(CurveSettings.CurveColors.CurveDarkSeaGreen, curveDarkSeaGreen);
            CurveColors.Add(CurveSettings.CurveColors.CurveDeepPink, curveDeepPink);
            CurveColors.Add(CurveSettings.CurveColors.CurveFirebrick, curveFirebrick);
            // The local Black is converted from CurveSettings.Black like the palette colours, and
            // it completes the CurveColors table.
            CurveColors.Add(CurveSettings.CurveColors.Black, Black);

            //gradients
            Gradients.Add(CurveSettings.PlotGradients.BackgroundGradient, new Tuple<GradientWrapper, Paint>(PlotSettings.PenBackgroundGradient, null));
        }
    }
}
