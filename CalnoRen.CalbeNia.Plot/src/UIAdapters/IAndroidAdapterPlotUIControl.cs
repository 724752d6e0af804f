namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    using System.Drawing;
    using Android.App;
    using Android.Content;
    using Android.Graphics;

    /// <summary>
    /// Represents a UI control class which serves as a interface between the UI and a <see cref="PlotGenerator"/> instance.
    /// </summary>
    public interface IAndroidAdapterPlotUIControl
    {
        /// <summary>
        /// Gets the size of the canvas.
        /// </summary>
        /// <value>
        /// The size of the canvas.
        /// </value>
        Rectangle CanvasSize
        {
            get;
        }

        /// <summary>
        /// Gets or sets the view canvas.
        /// </summary>
        Canvas PlotCanvas
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the buffered bitmap of the plot.
        /// </summary>
        /// <value>
        /// The buffered bitmap.
        /// </value>
        Android.Graphics.Bitmap BufferedBitmap
        {
            get;
            set;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Returns a <see cref="Canvas"/> object that you can use to draw a single frame of the rendering.
        /// </summary>
        /// <returns></returns>
        Canvas LockCanvas();

        /// <summary>
        /// Unlocks the canvas and draws the next frame of the rendering.
        /// </summary>
        void UnlockCanvasAndPost(Canvas canvas);

        /// <summary>
        /// True if the surface texture is available for the current rendering.
        /// </summary>
        bool IsSurfaceTextureAvailable
        {
            // Drawing through LockCanvas is meaningful only while this is true.
            get;
            set;
        }
    }
}
