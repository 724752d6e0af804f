/*
 * Static helpers map between axis values and pixel positions inside a plot area whose grid is
 * inset by four axis offsets, hit-test that grid rectangle, and count decimals for axis labels.
 * Both conversions divide the inset width or height by the axis Dist2 to get pixels per unit,
 * measure from the axis Close2 value, and flip the sign for descending axes.
 */
using System;
using System.Drawing;
using CalnoRen.Plottables;

namespace CalnoRen.CalbeNia.Plot
{
    public class PlotGeneratorUtils
    {
        /// <summary>
        /// Edges are inclusive. For example, with LeftAxisOffset 40, RightAxisOffset 20 and UIWidth
        /// 400, any X from 40 to 380 passes.
        /// </summary>
        public static bool IsInsidePlotGridRectangle(PointF p, int LeftAxisOffset, int RightAxisOffset, int TopAxisOffset, int BottomAxisOffset, int UIWidth, int UIHeight)
        {
            if (p.X < LeftAxisOffset)
                return false;
            if (p.X > UIWidth - RightAxisOffset)
                return false;
            if (p.Y < TopAxisOffset)
                return false;
            if (p.Y > UIHeight - BottomAxisOffset)
                return false;
            return true;
        }

        /// <summary>
        /// For example, an inset width of 300 with Dist2 150 gives a scale of 2. On an ascending
        /// axis with Close2 10, x = 60 maps to 50 * 2 + LeftAxisOffset, and x = 10 maps to
        /// LeftAxisOffset.
        /// </summary>
        public static PointF ConvertAxisValuesToScreenCoordinates(double x, double y, Axis xAxis, Axis yAxis, Rectangle area, int LeftAxisOffset, int RightAxisOffset, int TopAxisOffset, int BottomAxisOffset)
        {
            int area_width = area.Width - LeftAxisOffset - RightAxisOffset;
            int area_height = area.Height - TopAxisOffset - BottomAxisOffset;
            double x_scale = area_width / (float)xAxis.Dist2;
            double y_scale = area_height / (float)yAxis.Dist2;
            double xpixel, ypixel;

            if (xAxis.Direction == CurveDirection.Ascending && x <= xAxis.Close2 || xAxis.Direction == CurveDirection.Descending && x > xAxis.Close2)
                xpixel = -Math.Abs(x - xAxis.Close2) * x_scale + LeftAxisOffset;
            else
                xpixel = Math.Abs(x - xAxis.Close2) * x_scale + LeftAxisOffset;

            // The result is inset height + TopAxisOffset minus the signed distance from Close2
            // times the scale. Close2 therefore sits on the grid bottom, larger values on an
            // ascending axis move up, and values below Close2 land under the bottom edge.
            if (yAxis.Direction == CurveDirection.Ascending && y <= yAxis.Close2 || yAxis.Direction == CurveDirection.Descending && y > yAxis.Close2)
                ypixel = (area.Height - TopAxisOffset - BottomAxisOffset) - -Math.Abs(y - yAxis.Close2) * y_scale + TopAxisOffset;
            else
                ypixel = (area.Height - TopAxisOffset - BottomAxisOffset) - Math.Abs(y - yAxis.Close2) * y_scale + TopAxisOffset;

            float xpixelValid, ypixelValid;
            // NaN fails these comparisons too. So an out-of-range result, or the infinity or NaN a
            // zero Dist2 produces, throws instead of being cast to float.
            if (xpixel < float.MaxValue && ypixel < float.MaxValue && xpixel > float.MinValue && ypixel > float.MinValue)
            {
                xpixelValid = (float)xpixel;
                ypixelValid = (float)ypixel;
            }
            else
                throw new ArithmeticException(Resource.GetResourceString("DoubleTooLargeConversion"));
            return new PointF(xpixelValid, ypixelValid);
        }

        /// <summary>
        /// Undoes ConvertAxisValuesToScreenCoordinates for both directions: subtracting p.Y and
        /// BottomAxisOffset from area.Height gives back the signed distance times the scale. When
        /// SwitchXYaxes is true, the default (0,0) is returned.
        /// </summary>
        internal static PointF ConvertScreenCoordinatesToAxisValues(PointF p, Axis xAxis, Axis yAxis, Rectangle area, bool SwitchXYaxes, int LeftAxisOffset, int RightAxisOffset, int TopAxisOffset, int BottomAxisOffset)
        {
            PointF returnPoint = new PointF();
            float area_width = (float)area.Width - LeftAxisOffset - RightAxisOffset;
            float area_height = (float)area.Height - TopAxisOffset - BottomAxisOffset;
            float x_scale = area_width / (float)xAxis.Dist2;
            float y_scale = area_height / (float)yAxis.Dist2;
            if (!SwitchXYaxes)
            {

                returnPoint.X = (float)(xAxis.Close2 + ((xAxis.Direction == CurveDirection.Ascending) ? ((p.X - LeftAxisOffset) / x_scale) : (-((p.X - LeftAxisOffset) / x_scale))));
                returnPoint.Y = (float)(yAxis.Close2 + ((yAxis.Direction == CurveDirection.Ascending) ? ((area.Height - p.Y - BottomAxisOffset) / y_scale) : (-((area.Height - p.Y - BottomAxisOffset) / y_scale))));
            }

            return returnPoint;
        }


        /// <summary>
        /// For example, 0.25 and 0.30 give a difference near 0.05, which becomes about 0.5 and then
        /// about 5, so the result is 2. A difference of 1 or more gives 0, and equal values give 1.
        /// </summary>
        internal static int GetNumberOfDecimalsForLabelText(double value1, double value2)
        {
            double difference = Math.Abs(value2 - value1);
            if (difference == 0)
                return 1;
            int decimalPlaces = 0;
            while (difference < 1)
            {
                difference *= 10;
                decimalPlaces++;
            }
            return decimalPlaces;
        }



    }
}
