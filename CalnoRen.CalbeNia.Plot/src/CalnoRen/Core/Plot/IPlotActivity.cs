/*
 * Declares a peak-selection ignore flag and an edit-point index, both settable.
 */
namespace CalnoRen.Core.Plot
{
    public interface IPlotActivity
    {
        bool IgnorePeakSelected
        {
            get;
            set;
        }

        int PeakPointEditPointSelectedIndex
        {
            get;
            set;
        }
    }
}
