using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using CalnoRen.Comm;

namespace com.calnoren.pstouch
{
    /// <summary>
    /// The bar at the bottom of the main and manual control screens: the connection, the last
    /// potential/current reading of the connected instrument, the aux input when ShowAux is set,
    /// and whether the measurement is paused.
    /// </summary>
    public class StatusBar : LinearLayout
    {
        private readonly TextView _text;
        private CommManager _comm;
        private Status _lastStatus;
        private bool _paused;

        public bool ShowAux { get; set; }

        public StatusBar(Context context) : this(context, null) { }

        public StatusBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _text = new TextView(context);
            AddView(_text);
            Show();
        }

        /// <summary>Follows the status readings of comm (none when null).</summary>
        public void SetComm(CommManager comm)
        {
            if (_comm != null)
            {
                try { _comm.ReceiveStatus -= Comm_ReceiveStatus; } catch (Exception) { }
            }
            _comm = comm;
            _lastStatus = null;
            _paused = false;
            if (_comm != null)
            {
                _comm.ReceiveStatus += Comm_ReceiveStatus;
            }
            Post(Show);
        }

        public void OnPausedChanged(bool paused)
        {
            _paused = paused;
            Post(Show);
        }

        private void Comm_ReceiveStatus(object sender, StatusEventArgs e)
        {
            _lastStatus = e.GetStatus();
            Post(Show);
        }

        private void Show()
        {
            if (_comm == null)
            {
                _text.Text = "Not connected";
                return;
            }
            string text = _lastStatus == null ? "Connected" : _lastStatus.ToString();
            if (ShowAux && _lastStatus != null)
            {
                text += ", aux = " + _lastStatus.GetAuxInputAsVoltage().ToString("0.000") + " V";
            }
            if (_paused)
            {
                text += " (paused)";
            }
            _text.Text = text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetComm(null);
            }
            base.Dispose(disposing);
        }
    }
}
