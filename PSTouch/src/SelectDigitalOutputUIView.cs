/*
 * A LinearLayout that shows four checkboxes as a 4-bit mask from 0 to 15, where D0 is worth 1 and
 * D3 is worth 8. Any box change runs one shared handler. If a method is bound, the handler writes
 * the packed mask into the trigger value that the delay type selects. It then raises ValueChanged.
 * Initialize must run before Value is used, because Value reads the boxes it looks up.
 */
using Android.Content;
using Android.Widget;
using System;
using System.Diagnostics.CodeAnalysis;

namespace com.calnoren.pstouch
{
    [SuppressMessage("ReSharper", "UnusedParameter.Local")]
    public class SelectDigitalOutputUIView : LinearLayout
    {
        /// <summary>
        /// Selects which of the bound method's three trigger values a box change overwrites.
        /// </summary>
        public enum DelayType { Equil, Start, Delay }
        /// <summary>
        /// Stored only by the four-argument overload of SetDigitalLinesOutput.
        /// </summary>
        public int ILevel;
        public event EventHandler ValueChanged;

        private DelayType _delayType;
        private CalnoRen.Method _method;
        private CheckBox _cbD0;
        private CheckBox _cbD1;
        private CheckBox _cbD2;
        private CheckBox _cbD3;

        protected virtual void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public SelectDigitalOutputUIView(Context context) : base(context) { Initialize(context); }

        public void Initialize(Context context)
        {
            var view = Android.Views.LayoutInflater.From(context).Inflate(Resource.Layout.view_select_digital_output, this);
            _cbD0 = view.FindViewById<CheckBox>(Resource.Id.checkboxD0); _cbD0.CheckedChange += CbDOnCheckedChange;
            _cbD1 = view.FindViewById<CheckBox>(Resource.Id.checkboxD1); _cbD1.CheckedChange += CbDOnCheckedChange;
            _cbD2 = view.FindViewById<CheckBox>(Resource.Id.checkboxD2); _cbD2.CheckedChange += CbDOnCheckedChange;
            _cbD3 = view.FindViewById<CheckBox>(Resource.Id.checkboxD3); _cbD3.CheckedChange += CbDOnCheckedChange;
        }

        public void SetDigitalLinesOutput(int triggerLines, DelayType delayType, CalnoRen.Method method)
        {
            // Changing boxes here fires their handler while no method is bound, so this call
            // writes nothing to any method.
            _method = null;
            Value = triggerLines;
            _delayType = delayType;
            // Binding last means only later user clicks write the mask into the method.
            _method = method;
        }

        public void SetDigitalLinesOutput(int triggerLines, DelayType delayType, CalnoRen.Method method, int iLevel)
        {
            // Same unbinding as the three-argument overload; the difference is that ILevel is also
            // stored.
            _method = null;
            Value = triggerLines;
            _delayType = delayType;
            _method = method;
            ILevel = iLevel;
        }

        private void CbDOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // With no method bound, a change only raises ValueChanged.
            if (_method != null)
            {
                switch (_delayType)
                {
                    case DelayType.Equil:
                        _method.TriggerValueOnEquil = Value;
                        break;
                    case DelayType.Start:
                        _method.TriggerValueOnStart = Value;
                        break;
                    case DelayType.Delay:
                        _method.TriggerValueOnDelay = Value;
                        break;
                    default:
                        // Reached only for a value cast into DelayType outside its three members.
                        throw new ArgumentOutOfRangeException();
                }
            }
            OnValueChanged();
        }

        public int Value
        {
            get
            {
                // The mask is read back from the boxes each time, so it always matches the
                // display; for example, D0 and D2 checked give 1 + 4 = 5.
                var value = 0;
                if (_cbD0.Checked)
                {
                    value++;
                }
                if (_cbD1.Checked)
                {
                    value += 2;
                }
                if (_cbD2.Checked)
                {
                    value += 4;
                }
                if (_cbD3.Checked)
                {
                    value += 8;
                }
                return value;
            }
            set
            {
                // Only the low four bits count: 18 checks only D1, so Value then reads 2.
                _cbD0.Checked = (value & 1) == 1;
                _cbD1.Checked = (value & 2) == 2;
                _cbD2.Checked = (value & 4) == 4;
                _cbD3.Checked = (value & 8) == 8;
                // Each box whose state changes has already raised ValueChanged through the
                // handler, so listeners can see several events for one assignment.
                OnValueChanged();
            }
        }
    }
}
