namespace CalnoRen.CalbeNia.Plot.UIAdapters
{
    using Android.App;
    using CalnoRen.CalbeNia.Plot;
    using CalnoRen.CalbeNia.Plot.Wrappers;
    using System;

    /// <summary>
    /// Represents an adapter which interfaces between a <see cref="PlotGenerator"/> instance and an UI class. In the case of Android
    /// </summary>
    public interface IPlotGeneratorAndroidUIAdapter
    {
        /// <summary>
        /// Gets or sets the parent activity.
        /// </summary>
        /// <value>
        /// The parent activity.
        /// </value>
        Android.App.Activity ParentActivity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DPI scale factor.
        /// </summary>
        /// <value>
        /// The DPI scale factor.
        /// </value>
        float DPIScaleFactor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the thread manager.
        /// </summary>
        /// <value>
        /// The thread manager.
        /// </value>
        CalnoRen.CalbeNia.Plot.PlotGeneratorAndroidUIAdapterThreadManager ThreadManager
        {
            get;
            set;
        }

        /// <summary>
        /// Redraws the plot.
        /// </summary>
        void Redraw();

        /// <summary>
        /// Sets the busy.
        /// </summary>
        void SetBusy();

        /// <summary>
        /// Sets the not busy.
        /// </summary>
        void SetNotBusy();

        /// <summary>
        /// Resizes this object
        /// </summary>
        void Resize();

        /// <summary>
        /// Gets called when a mouse down event has occured.
        /// </summary>
        void OnMouseDown(Events.Wrappers.CustomMouseEventArgs ce);

        /// <summary>
        /// Gets called when a mouse move event has occured.
        /// </summary>
        void OnMouseMove(Events.Wrappers.CustomMouseEventArgs ce);

        /// <summary>
        /// Gets called when a mouse up event has occured.
        /// </summary>
        void OnMouseUp(Events.Wrappers.CustomMouseEventArgs ce);

        /// <summary>
        /// Gets called when a mouse wheel event has occured.
        /// </summary>
        void OnMouseWheel(Events.Wrappers.CustomMouseEventArgs ce);

        /// <summary>
        /// Runs the given action on the plot thread.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <param name="action">The action to run.</param>
        /// <param name="threadType">The kind of action.</param>
        /// <param name="requiresTextureAvailable">if set to <c>true</c> the action requires the surface texture to be available.</param>
        void RunOnPlotThread(string name, Action action, enumThreadType threadType = enumThreadType.Miscellaneous, bool requiresTextureAvailable = true);
    }
}
