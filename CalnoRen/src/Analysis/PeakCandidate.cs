namespace CalnoRen.Analysis
{
    /// <summary>
    /// A peak found in the semiderivative of a curve: its index in the data and the shape
    /// parameters (position, amplitude, width, offset) that are estimated and then fitted.
    /// </summary>
    internal class PeakCandidate
    {
        private readonly int index;
        private readonly double value;
        private double position;
        private double amplitude;
        private double width;
        private double offset = double.NaN;

        /// <param name="index">Index of the peak in the data.</param>
        /// <param name="x">Position of the peak.</param>
        /// <param name="y">Value at the peak.</param>
        public PeakCandidate(int index, double x, double y)
        {
            this.index = index;
            position = x;
            value = y;
        }

        /// <summary>Index of the peak in the data.</summary>
        public int GetIndex() => index;

        /// <summary>Position of the peak.</summary>
        public double GetPosition() => position;

        public void SetPosition(double newPosition) => position = newPosition;

        /// <summary>Amplitude of the peak above its offset.</summary>
        public double GetAmplitude() => amplitude;

        public void SetAmplitude(double newAmplitude) => amplitude = newAmplitude;

        /// <summary>Width of the peak.</summary>
        public double GetWidth() => width;

        public void SetWidth(double newWidth) => width = newWidth;

        /// <summary>Offset under the peak; until fitted, the peak value minus the amplitude.</summary>
        public double GetOffset() => double.IsNaN(offset) ? value - amplitude : offset;

        public void SetOffset(double newOffset) => offset = newOffset;

        /// <summary>The shape parameters: position, amplitude, width and offset.</summary>
        public double[] GetParameters() => new double[] { GetPosition(), GetAmplitude(), GetWidth(), GetOffset() };
    }
}
