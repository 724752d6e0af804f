/*
 * Binds a plot generator of type T to a concrete drawing surface. Subclasses supply the canvas
 * size, text measuring, drawing primitives and thread scheduling. The base class holds the
 * generator reference and the axis margins, and forwards redraw, busy and resize calls to the
 * generator. Mouse input comes in through the virtual On methods and is passed on to the internal
 * event subscribers. PlotGenerator must be set before the offset getters or the forwarding methods
 * are used, because they dereference it.
 */
using System;
using CalnoRen.CalbeNia.Events.Wrappers;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using System.Drawing;

namespace CalnoRen.CalbeNia.Plot.UIAdapter
{

    public abstract class PlotGeneratorUIAdapterBase<T> where T : IPlotGenerator
    {
        protected internal T PlotGenerator { get; set; }

        /// <summary>
        /// The rectangle is anchored at the origin and built from the subclass's Width and Height,
        /// so an 800 by 600 surface gives (0, 0, 800, 600).
        /// </summary>
        public virtual Rectangle Size { get { return new Rectangle(0, 0, this.Width, this.Height); } }
        public abstract int Height { get; }
        public abstract int Width { get; }

        public virtual int TopAxisOffset
        {
            get
            {
                // Without a secondary X axis, the stored margin is returned unchanged.
                if (!PlotGenerator.DrawSecondaryXAxis) { return _TopAxisOffset; }
                // Room for two axis-name labels is added on top of the stored margin. With a base
                // of 10 and a label height of 12, the result is 10 + 2 * 12 = 34.
                return _TopAxisOffset + 2 * GetAxisNameLabelHeight(PlotGenerator.XAxisTop);
            }
            set { _TopAxisOffset = value; }
        }

        public virtual int BottomAxisOffset { get { return _BottomAxisOffset; } set { _BottomAxisOffset = value; } }

        public virtual int LeftAxisOffset { get { return _LeftAxisOffset; } set { _LeftAxisOffset = value; } }

        public virtual int RightAxisOffset
        {
            get
            {
                if (!PlotGenerator.DrawSecondaryYAxis) { return _RightAxisOffset; }
                // The right margin reserves four label heights for the secondary Y axis name. With
                // a base of 10 and a label height of 12, the result is 10 + 4 * 12 = 58.
                return _RightAxisOffset + 4 * GetAxisNameLabelHeight(PlotGenerator.YAxisRight);
            }
            set { _RightAxisOffset = value; }
        }


        internal delegate void CustomMouseEventHandler(CustomMouseEventArgs e);

        internal event CustomMouseEventHandler MouseMove;
        internal event CustomMouseEventHandler MouseDown;
        internal event CustomMouseEventHandler MouseUp;
        internal event CustomMouseEventHandler MouseWheel;

        public virtual void OnMouseMove(CustomMouseEventArgs e)
        {
            // The null check lets the event be raised when nothing has subscribed, without
            // throwing.
            if (MouseMove == null) { return; }
            MouseMove.Invoke(e);
        }
        public virtual void OnMouseDown(CustomMouseEventArgs e) { if (MouseDown == null) { return; } MouseDown.Invoke(e); }
        public virtual void OnMouseUp(CustomMouseEventArgs e) { if (MouseUp == null) { return; } MouseUp.Invoke(e); }
        public virtual void OnMouseWheel(CustomMouseEventArgs e) { if (MouseWheel == null) { return; } MouseWheel.Invoke(e); }


        public void Redraw() { this.PlotGenerator.Redraw(); }

        public void SetBusy() { this.PlotGenerator.OnBusy(); }
        public void SetNotBusy() { this.PlotGenerator.OnNotBusy(); }

        /// <summary>
        /// The generator is redrawn first, and only then notified of the resize.
        /// </summary>
        public void Resize() { this.PlotGenerator.Redraw(); this.PlotGenerator.OnResize(); }


        /// <summary>
        /// Feeds the extra top and right margins, so its value directly scales the axis offsets.
        /// </summary>
        protected abstract int GetAxisNameLabelHeight(Axis axis);

        public abstract void Dispose();



        public abstract void RenderCanvas();
        public abstract void ClearCanvas();
        public abstract void RotateCanvas(int angleInDegrees);

        public abstract void DrawLine(PointF start, PointF end, PlotPens plotPen);
        public abstract void DrawLine(PointF start, PointF end, PlotColors plotColor);

        public abstract void DrawRectangle(RectangleF rectangle, PlotPens plotPen, bool fill = false);
        public abstract void DrawRectangle(RectangleF rectangle, PlotColors plotColor, bool fill = false);

        public abstract void DrawEllipse(RectangleF rectangle, PlotPens plotPen, bool fill = false);
        public abstract void DrawEllipse(RectangleF rectangle, PlotColors plotColor, bool fill = false);

        public abstract void DrawGradient(RectangleF rect, PlotGradients plotGradient);

        public abstract void DrawString(string s, PointF point, PlotFonts plotFont);
        public abstract void DrawString(string s, RectangleF rectangle, PlotFonts plotFont);

        public abstract System.Drawing.Size MeasureString(string s, PlotFonts plotFont);

        public abstract void RunOnPlotThread(string name, Action action, enumThreadType threadType = enumThreadType.Miscellaneous, bool requiresTextureAvailable = true);
        public abstract void RunOnPlotThreadUnsafe(string name, Action action, enumThreadType threadType = enumThreadType.Miscellaneous, bool requiresTextureAvailable = true);
        public abstract bool IsThreadQueued(enumThreadType threadType);



        /// <summary>
        /// The backing fields start from the PlotSettings defaults. The setters replace only these
        /// base values, while the top and right getters still add label space at read time.
        /// </summary>
        private int _TopAxisOffset = PlotSettings.TopAxisOffset;
        private int _BottomAxisOffset = PlotSettings.BottomAxisOffset;
        private int _LeftAxisOffset = PlotSettings.LeftAxisOffset;
        private int _RightAxisOffset = PlotSettings.RightAxisOffset;
    }
}
