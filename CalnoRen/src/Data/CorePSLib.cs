namespace CalnoRen.Common
{
    /// <summary>
    /// How the library is used: inside an application (default) or as the console of an
    /// instrument, where readings keep their timing flags when copied.
    /// </summary>
    public enum OperationMode
    {
        Default = 0,
        ConsoleInstrument = 1,
    }

    /// <summary>
    /// Library-wide settings.
    /// </summary>
    public static class CorePSLib
    {
        public static OperationMode OperationMode { get; set; } = OperationMode.Default;
    }
}
