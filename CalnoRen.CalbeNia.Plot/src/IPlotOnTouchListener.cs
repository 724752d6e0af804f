namespace CalnoRen.CalbeNia.Plot
{
    using Android.Views;

    /// <summary>
    /// Represents an object that holds the touch info of the user on an android plot.
    /// </summary>
    public interface IPlotOnTouchListener
    {
        /// <summary>
        /// True if the surface texture is available for the current rendering.
        /// </summary>
        bool IsSurfaceTextureAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// >Called when a touch event was dispatched to this view. This allows listeners to get a chance to respond before the target view.
        /// </summary>
        /// <param name="v">The View the touch event has been dispatched to.</param>
        /// <param name="e">The MotionEvent object containing full information about the event.</param>
        /// <returns>True if the listener has consumed the event, false otherwise.</returns>
        bool OnTouch(Android.Views.View v, Android.Views.MotionEvent e);
    }
}
