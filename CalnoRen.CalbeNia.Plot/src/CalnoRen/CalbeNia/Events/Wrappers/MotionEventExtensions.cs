namespace CalnoRen.CalbeNia.Events.Wrappers
{
    using System;
    using Android.Views;

    /// <summary>
    /// Represents the method that handles a <see cref="CustomMouseEventArgs"/> event.
    /// </summary>
    internal delegate void CustomMouseEventHandler(object sender, CustomMouseEventArgs e);

    /// <summary>
    /// Extension methods for <see cref="MotionEvent"/>
    /// </summary>
    internal static class MotionEventExtensions
    {
        /// <summary>
        /// Creates a new instance of <see cref="CustomMouseEventArgs"/> for the given <see cref="MotionEvent"/>.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        internal static CustomMouseEventArgs ToCustomMouseEventArgs(this MotionEvent e)
        {
            var eventArgs = new CustomMouseEventArgs();

            // if mouse event, find which button was pressed
            switch (e.Action)
            {
                // Down, Up and Move are all reported as the right button. Any other action leaves
                // Button at its default value.
                case MotionEventActions.Down:
                case MotionEventActions.Up:
                case MotionEventActions.Move:
                {
                    eventArgs.Button = CustomMouseEventArgs.MouseButtons.Right;
                    break;
                }
                default:
                    break;
            }
            // Touch coordinates are floats and are rounded to whole pixels. For example, 10.5
            // becomes 10, because Math.Round rounds to even by default.
            eventArgs.X = Convert.ToInt32(Math.Round(e.GetX()));
            eventArgs.Y = Convert.ToInt32(Math.Round(e.GetY()));

            return eventArgs;
        }

    }

}
