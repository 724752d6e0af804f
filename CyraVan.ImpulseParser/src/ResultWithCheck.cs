namespace CyraVan.ImpulseParser
{
    /// <summary>
    /// A result together with a check value; ParseCsv gives string.Empty as the check when the
    /// file was read, else the message the user was shown.
    /// </summary>
    internal class ResultWithCheck<TResult, TCheck>
    {
        public TResult? Result { get; }
        public TCheck Check { get; }

        public ResultWithCheck(TResult? result, TCheck check)
        {
            Result = result;
            Check = check;
        }
    }
}
