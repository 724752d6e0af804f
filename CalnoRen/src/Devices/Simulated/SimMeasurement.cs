using System;
using System.IO;

namespace CalnoRen.Devices.Simulated
{
    /// <summary>
    /// A measurement the built-in Simulator plays back: made from the method string the host sent,
    /// it writes its samples to the host's writer on its own thread and raises OnFinish at the end.
    /// </summary>
    public abstract class SimMeasurement : IDisposable
    {
        public delegate void MeasurementFinishedEventHandler();
        public event MeasurementFinishedEventHandler OnFinish;

        /// <summary>The method string the measurement was made from.</summary>
        protected string _command;
        /// <summary>Writer to the host.</summary>
        protected TextWriter _writer;
        /// <summary>Thread that writes the samples.</summary>
        protected PSThread _thread;
        /// <summary>Number of samples to write.</summary>
        protected int _sampleCount;

        protected volatile bool _aborted;

        protected SimMeasurement(string command, TextWriter writer)
        {
            _command = command ?? string.Empty;
            _writer = writer;
        }

        /// <summary>Reads the parameter values and starts writing samples.</summary>
        internal abstract void ConfigureAndStart();

        /// <summary>Creates the measurement for a method string and starts it.</summary>
        public static SimMeasurement CreateMethodFromString(string methodstring, TextWriter writer)
        {
            SimMeasurement measurement = new SimulatedTimedMeasurement(methodstring, writer);
            measurement.ConfigureAndStart();
            return measurement;
        }

        /// <summary>
        /// The value of a parameter in a method string ("key=value" entries separated by ';' or
        /// new lines, decimal or 0x-hex); 0 when the key is absent or its value is no number.
        /// </summary>
        public static int GetParameterValue(string command, string key)
        {
            if (string.IsNullOrEmpty(command) || string.IsNullOrEmpty(key))
                return 0;
            foreach (string entry in command.Split(new[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq < 0 || entry.Substring(0, eq).Trim() != key)
                    continue;
                string value = entry.Substring(eq + 1).Trim();
                try
                {
                    return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? Convert.ToInt32(value.Substring(2), 16)
                        : int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException) { return 0; }
                catch (OverflowException) { return 0; }
            }
            return 0;
        }

        /// <summary>Called by the sample writer when it is done.</summary>
        protected void RaiseFinished()
        {
            OnFinish?.Invoke();
        }

        public virtual void Abort()
        {
            _aborted = true;
        }

        public virtual void Dispose()
        {
            _aborted = true;
        }
    }
}
