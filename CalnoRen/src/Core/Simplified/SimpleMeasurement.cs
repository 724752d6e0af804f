namespace CalnoRen.Core.Simplified.Data
{
    /// <summary>
    /// A measurement of a loaded session, as handed to callers that only read its data.
    /// </summary>
    public class SimpleMeasurement
    {
        private readonly Measurement _measurement;

        public SimpleMeasurement(Measurement measurement)
        {
            _measurement = measurement;
        }
    }
}
