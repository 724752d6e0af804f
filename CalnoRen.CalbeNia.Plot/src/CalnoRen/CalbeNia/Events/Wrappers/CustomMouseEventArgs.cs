/*
 * Holds one mouse event's button, click count, position, wheel deltas and optional rectangle in
 * public fields, with Location combining X and Y.
 */
using System;
using System.Drawing;

namespace CalnoRen.CalbeNia.Events.Wrappers
{
    public class CustomMouseEventArgs : EventArgs
    {
        public MouseButtons Button;
        public int Clicks;
        public int X;
        public int Y;
        public int Delta;
        /// <summary>
        /// Neither constructor sets DeltaX or DeltaY, so they stay 0 until assigned.
        /// </summary>
        public int DeltaX;
        public int DeltaY;
        public Rectangle Rectangle;
        public bool IsZoomRectangle;

        public CustomMouseEventArgs()
        {
            // The default enum value 0 is Left, so None is set explicitly.
            Button = MouseButtons.None;
        }

        public CustomMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, Rectangle rectangle = new Rectangle(), bool isZoomRectangle = false)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
            Rectangle = rectangle;
            IsZoomRectangle = isZoomRectangle;
        }

        /// <summary>
        /// Built fresh on each read from the current X and Y.
        /// </summary>
        public Point Location => new Point(X, Y);

        public enum MouseButtons
        {
            Left,
            Middle,
            Right,
            None
        }
    }
}
