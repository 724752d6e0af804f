/*
 * Holds the settings of one level: its value, duration, optional min and max limits, recording
 * flag and start-trigger value, and raises PropertyChanged from every setter. When built with an
 * IPotentiometric, Level is stored relative to that method's OriginalAppliedCurrentRange and read
 * back rescaled to its AppliedCurrentRange. The setter first moves the original range to the
 * applied one, so a newly written value is read back unscaled until the applied range changes.
 * Without one, Level is a plain stored float.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalnoRen.Techniques
{
    public class EILevel : INotifyPropertyChanged
    {

        /// <summary>
        /// May be null; every use in Level checks for that before reading ranges.
        /// </summary>
        private IPotentiometric _potentiometric;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="potentiometric">Potentiometric method</param>
        public EILevel(IPotentiometric potentiometric = null)
        {
            _potentiometric = potentiometric;
        }

        /// <summary>
        /// Value of level in Volt or Ampere
        /// </summary>
        public float Level
        {
            get {
                if (_potentiometric == null) return _level;

                // NaN marks that no original range was recorded, which skips the rescaling below.
                float OrigLogFactor = _potentiometric.OriginalAppliedCurrentRange.HasValue ? (float)Math.Log10(CurrentRange.GetCRFactor(_potentiometric.OriginalAppliedCurrentRange.Value)) : float.NaN;
                if (!float.IsNaN(OrigLogFactor) && _potentiometric.AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(_potentiometric.OriginalAppliedCurrentRange.Value))
                {
                    // Equals _level times the original factor divided by the applied factor; with
                    // an original factor of 100 and an applied factor of 10, a stored 2 reads back
                    // as 20.
                    return _level * (float)Math.Pow(10, OrigLogFactor - Math.Log10(_potentiometric.AppliedCurrentRange.Factor));
                }
                return _level;
            }
            set {
                // Rebases the original range onto the applied one before storing, so the new value
                // belongs to the range now in use.
                if (_potentiometric?.OriginalAppliedCurrentRange != null && _potentiometric.AppliedCurrentRange.CRbyte != CurrentRange.GetCRByte(_potentiometric.OriginalAppliedCurrentRange.Value))
                    _potentiometric.OriginalAppliedCurrentRange = CurrentRange.GetCRfromCRByte(_potentiometric.AppliedCurrentRange.CRbyte);
                _level = value;
                OnPropertyChanged(nameof(Level));
            }
        }
        /// <summary>
        /// Protected so ELevel can read and write it directly, bypassing the range rescaling.
        /// </summary>
        protected float _level;

        /// <summary>
        /// Duration of level in s.
        /// </summary>
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; OnPropertyChanged(nameof(Duration)); }
        }
        /// <summary>
        /// Starts at one second.
        /// </summary>
        private float _duration = 1;

        public bool UseMinLimit
        {
            get { return _useMinLimit; }
            set { _useMinLimit = value; OnPropertyChanged(nameof(UseMinLimit)); }
        }
        private bool _useMinLimit = false;

        public bool UseMaxLimit
        {
            get { return _useMaxLimit; }
            set { _useMaxLimit = value; OnPropertyChanged(nameof(UseMaxLimit)); }
        }
        private bool _useMaxLimit = false;

        public float MinLimit
        {
            get { return _minLimit; }
            set { _minLimit = value; OnPropertyChanged(nameof(MinLimit)); }
        }
        private float _minLimit;

        public float MaxLimit
        {
            get { return _maxLimit; }
            set { _maxLimit = value; OnPropertyChanged(nameof(MaxLimit)); }
        }
        private float _maxLimit;

        public bool Record
        {
            get { return _record; }
            set { _record = value; OnPropertyChanged(nameof(Record)); }
        }
        private bool _record = true;

        /// <summary>
        /// Trigger value on start
        /// </summary>
        public int TriggerValueOnStart
        {
            get { return _TriggerValueOnStart; }
            set { _TriggerValueOnStart = value; OnPropertyChanged(nameof(TriggerValueOnStart));}
        }
        private int _TriggerValueOnStart = 0;

        // Use value from trigger on start instead of level value. Default = disabled
        public bool UseTriggerOnStart
        {
            get { return _useTriggerOnStart; }
            set { _useTriggerOnStart = value; OnPropertyChanged(nameof(UseTriggerOnStart)); }
        }
        private bool _useTriggerOnStart = false;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass names with nameof, so CallerMemberName only fills in when called without an
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
