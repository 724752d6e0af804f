namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Represents a generator which draws a plot with its axes.
    /// </summary>
    public interface IPlotGenerator
    {
        /// <summary>
        /// Gets or sets the X-axis top.
        /// </summary>
        /// <value>
        /// The X-axis top.
        /// </value>
        Axis XAxisTop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the X-axis bottom.
        /// </summary>
        /// <value>
        /// The X-axis bottom.
        /// </value>
        Axis XAxisBottom
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Y-axis left.
        /// </summary>
        /// <value>
        /// The Y-axis left.
        /// </value>
        Axis YAxisLeft
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Y-axis right.
        /// </summary>
        /// <value>
        /// The Y-axis right.
        /// </value>
        Axis YAxisRight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the X-axis selected.
        /// </summary>
        /// <value>
        /// The X-axis selected.
        /// </value>
        Axis XAxisSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Y-axis selected.
        /// </summary>
        /// <value>
        /// The Y-axis selected.
        /// </value>
        Axis YAxisSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to hide X axis texts.
        /// </summary>
        /// <value>
        /// <c>true</c> if texts are hidden; otherwise, <c>false</c>.
        /// </value>
        bool HideXAxisTexts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to hide Y axis texts.
        /// </summary>
        /// <value>
        /// <c>true</c> if texts are hidden; otherwise, <c>false</c>.
        /// </value>
        bool HideYAxisTexts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to hide X axis values.
        /// </summary>
        /// <value>
        /// <c>true</c> if values are hidden; otherwise, <c>false</c>.
        /// </value>
        bool HideXAxisValues
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to hide Y axis values.
        /// </summary>
        /// <value>
        /// <c>true</c> if values are hidden; otherwise, <c>false</c>.
        /// </value>
        bool HideYAxisValues
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the X-axis top.
        /// </summary>
        /// <value>
        /// <c>true</c> if secondary X-axis is shown; otherwise, <c>false</c>.
        /// </value>
        bool DrawSecondaryXAxis
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Y-axis right.
        /// </summary>
        /// <value>
        /// <c>true</c> if secondary Y-axis is shown; otherwise, <c>false</c>.
        /// </value>
        bool DrawSecondaryYAxis
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to switch X and Y axes.
        /// </summary>
        /// <value>
        /// <c>true</c> if [switch X Y axes]; otherwise, <c>false</c>.
        /// </value>
        bool SwitchXYAxes
        {
            get;
            set;
        }

        /// <summary>
        /// Redraws this objects plot.
        /// </summary>
        void Redraw();

        /// <summary>
        /// Allows the PlotGenerator to call it's associated UI adapter to indicate a process is busy
        /// </summary>
        void OnBusy();

        /// <summary>
        /// Allows the PlotGenerator to call it's associated UI adapter to indicate a process is finished
        /// </summary>
        void OnNotBusy();

        /// <summary>
        /// Gets called when a resize event has occured.
        /// </summary>
        void OnResize();
    }
}
