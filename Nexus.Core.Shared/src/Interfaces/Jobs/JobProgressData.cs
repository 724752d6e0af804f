/*
 * Tracks progress within a range, rescales it to a percentage and raises ProgressChanged on each
 * accepted report; JobProgressEventArgs carries an id, a percentage and a status.
 */
using System;

namespace Nexus.Core.Shared.Interfaces.Jobs
{
    public class JobProgressData
    {
        public event Action ProgressChanged;

        private double _minRange;
        private double _maxRange = 100;
        private double _currentProgress;
        private string _currentStatus = string.Empty;

        public JobProgressData(double minRange, double maxRange)
        {
            _minRange = minRange;
            _maxRange = maxRange;
            _currentProgress = 0;
        }

        /// <summary>
        /// Maps the current value onto 0 to 100 across the range. For a range of 20 to 60 and a
        /// progress of 30, (30-20)/(60-20)*100 gives 25.
        /// </summary>
        public double Percentage => (_currentProgress - _minRange) / (_maxRange - _minRange) * 100;

        public string CurrentStatus => _currentStatus;

        public void Report(double progressValue, string currentStatus)
        {
            // A value outside the range throws before any state changes, so the progress and
            // status keep their last values and no event fires.
            if (progressValue < _minRange || progressValue > _maxRange) throw new ArgumentOutOfRangeException(nameof(progressValue));

            _currentProgress = progressValue;
            // A null or empty status keeps the previous text, so callers can report a number
            // alone.
            if (!string.IsNullOrEmpty(currentStatus))
                _currentStatus = currentStatus;
            ProgressChanged?.Invoke();
        }
    }

    public class JobProgressEventArgs
    {
        public JobProgressEventArgs(Guid id, double percentage, string status)
        {
            Id = id;
            Status = status;
            Percentage = percentage;
        }

        public Guid Id { get; private set; }

        public string Status { get; private set; }

        public double Percentage { get; private set; }
    }
}
