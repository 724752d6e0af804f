/*
 * Pins the rules the plot jobs rely on, using Axis and PlotGeneratorUtils directly, and a
 * PlotHost's ThreadManager for queue merging. Axis keeps Min2 below Max2 whatever order values
 * arrive in, widens a zero-width range, and orders Close2 and Far2 by direction. The pixel mapping
 * puts values between the axis offsets and mirrors them on a descending axis. Plot work of some
 * kinds, once queued, replaces or absorbs pending work of other kinds.
 */
using System;
using System.Drawing;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.Plottables;
using CalnoRen.Units;

namespace CalnoRen.Plot.Tests
{
    /// <summary>The rules the plot jobs rest on: axis edges, smart scaling, value-to-pixel mapping, plot-thread queue merging.</summary>
    [Collection("plot")]
    public class PlotRuleTests
    {
        [Fact]
        public void Axis_edges_are_ordered_widened_when_equal_and_smart_scaled_to_round_values()
        {
            // The axis is built with 3 then 1, yet Min2 is 1 and Max2 is 3: the edges are sorted.
            var axis = new Axis(new Volt(), CurveDirection.Ascending, 3, 1, Axis.enumAxisOrientation.Bottom, false);
            Assert.Equal((1.0, 3.0), (axis.Min2, axis.Max2));
            Assert.Equal((1.0, 3.0), (axis.Close2, axis.Far2));

            axis.SetAxisValues(5, 5);
            // Equal edges are widened: 5 and 5 give 4.5 to 5.5, while 0 and 0 give -1 to 1.
            Assert.Equal((4.5, 5.5), (axis.Min2, axis.Max2));
            axis.SetAxisValues(0, 0);
            Assert.Equal((-1.0, 1.0), (axis.Min2, axis.Max2));
            Assert.Throws<ArgumentException>(() => axis.SetAxisValues(0, double.PositiveInfinity));

            // 0.013 to 0.34 is rounded outward to 0 and 0.4. The call returns true here, and an
            // identical second call returns false.
            Assert.True(axis.SmartScale2(0.013, 0.34));
            Assert.Equal((0.0, 0.4), (axis.Min2, axis.Max2));
            Assert.False(axis.SmartScale2(0.013, 0.34));

            axis.Direction = CurveDirection.Descending;
            axis.SetAxisValues(-2, 8);
            // On a descending axis Close2 is the larger edge, 8, and Far2 the smaller, -2.
            Assert.Equal((8.0, -2.0), (axis.Close2, axis.Far2));
        }

        [Fact]
        public void Values_map_to_pixels_inside_the_axis_offsets_and_mirror_on_a_descending_axis()
        {
            var x = new Axis(new Volt(), CurveDirection.Ascending, 0, 10, Axis.enumAxisOrientation.Bottom, false);
            var y = new Axis(new MicroAmpere(), CurveDirection.Ascending, 0, 4, Axis.enumAxisOrientation.Left, false);
            var area = new Rectangle(0, 0, 500, 300);
            // Traced for X: a width of 500 minus offsets of 50 and 50 leaves 400 px for 0 to 10,
            // which is 40 px per unit, so x = 2 lands at 50 + 80 = 130. For Y, 300 minus 100
            // leaves 200 px for 0 to 4, and y = 0 sits at the bottom, 300 − 50 = 250.
            Assert.Equal(new PointF(130, 250), PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(2, 0, x, y, area, 50, 50, 50, 50));
            Assert.Equal(new PointF(450, 50), PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(10, 4, x, y, area, 50, 50, 50, 50));

            x.Direction = CurveDirection.Descending;
            Assert.Equal(50f, PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(10, 0, x, y, area, 50, 50, 50, 50).X);
            // A descending X mirrors the mapping: 10 goes to the left offset, 50, and 2 goes to
            // 450 − 80 = 370.
            Assert.Equal(370f, PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(2, 0, x, y, area, 50, 50, 50, 50).X);
        }

        [Fact]
        public void Queued_plot_work_is_merged_so_a_rescale_or_redraw_covers_later_redraws_and_point_drawing()
        {
            // layout: false skips the control's Layout call, which is what leaves the plot without
            // a surface below.
            using var host = new PlotHost(layout: false);
            var tm = host.Plot.UIAdapter.ThreadManager;
            // Without a surface nothing runs: the worker holds the first item, the rest wait in the queue.
            tm.QueueThread(() => { }, enumThreadType.Miscellaneous);
            // Waits up to 3 s for the worker to take this first item off the queue. After that,
            // the items queued next stay in the queue where they can be inspected.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !tm.IsThreadQueued(enumThreadType.Miscellaneous), 3000));

            tm.QueueThread(() => { }, enumThreadType.DrawCurvePoints);
            tm.QueueThread(() => { }, enumThreadType.Redraw);
            // A queued Redraw absorbs a pending DrawCurvePoints, and a DrawCurvePoints queued
            // behind a Redraw is dropped as well.
            Assert.False(tm.IsThreadQueued(enumThreadType.DrawCurvePoints));
            tm.QueueThread(() => { }, enumThreadType.DrawCurvePoints);
            Assert.False(tm.IsThreadQueued(enumThreadType.DrawCurvePoints));

            tm.QueueThread(() => { }, enumThreadType.Rescale);
            // Rescale in turn absorbs the pending Redraw and any Redraw queued after it, and stays
            // queued itself.
            Assert.False(tm.IsThreadQueued(enumThreadType.Redraw));
            tm.QueueThread(() => { }, enumThreadType.Redraw);
            Assert.False(tm.IsThreadQueued(enumThreadType.Redraw));
            Assert.True(tm.IsThreadQueued(enumThreadType.Rescale));

            // The app's kinds are the same kinds: hiding all replaces a pending show-all.
            tm.QueueThread(() => { }, enumThreadType.View);
            tm.QueueThread(() => { }, enumThreadType.Visibility);
            Assert.False(tm.IsThreadQueued(enumThreadType.ShowAll));
            // View and Visibility are queued as ShowAll and HideAll, so the later hide leaves only
            // HideAll pending.
            Assert.True(tm.IsThreadQueued(enumThreadType.HideAll));
        }
    }
}
