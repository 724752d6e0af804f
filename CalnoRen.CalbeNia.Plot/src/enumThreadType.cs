namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// The kinds of actions that can be queued on the plot thread.
    /// </summary>
    public enum enumThreadType
    {
        /// <summary>
        /// Kinds of work queued with RunOnPlotThread. Miscellaneous is the default kind.
        /// </summary>
        Miscellaneous,
        Rescale,
        ChangePlotMode,
        ShowAll,
        HideAll,
        DrawCurvePoints,
        Redraw,
        SetSmartScaling,
        SetSelectedCurve,
        SetOnlySelectedCurveVisible,
        SetCurveVisibility,
        ChangeCanvasSize,

        // The names the app queues its work under, joined to the kinds above.
        Background = ChangePlotMode,
        SmartScale = SetSmartScaling,
        View = ShowAll,
        Visibility = HideAll,
        Gui = SetSelectedCurve,
        ImmediateGui = SetCurveVisibility,
        CPU = Miscellaneous,
        Calculation = Miscellaneous,
        Common = Miscellaneous,
        PlotLoop = Miscellaneous,
        Foreground = Miscellaneous,
        UI = Miscellaneous
    }
}
