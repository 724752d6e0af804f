/*
 * An EditText that passes the Back key to its own key handling before the input method sees it. It
 * also exposes a parameterless EnterPressed event, which fires only when TriggerEnterPressed is
 * called.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Content.PM;

namespace com.calnoren.pstouch
{
    // this Custom EditText does not loose focus when keyboard hides
    public class EditTextExtended : EditText
    {
        public EditTextExtended(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        public EditTextExtended(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
        public EditTextExtended(Context context)
            : base(context)
        {
        }
 
        /// <summary>
        /// Back is first dispatched through this view's own key handling. Returning false marks it
        /// as not handled, so the input method still receives it afterwards.
        /// </summary>
        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent kEvent)
        {
            if (kEvent.KeyCode == Keycode.Back)
            {
                DispatchKeyEvent(kEvent);
                return false; 
            }

            return base.OnKeyPreIme(keyCode, kEvent);
        }

        public delegate void EventEnterPressed();
		public event EventEnterPressed EnterPressed;

        /// <summary>
        /// This class never raises EnterPressed from a key event itself. With no subscribers, this
        /// call does nothing.
        /// </summary>
        public virtual void TriggerEnterPressed()
        {
            this.OnEnterPressed();
        }

        protected virtual void OnEnterPressed()
        {
            if (EnterPressed != null)
            {
                EnterPressed();
            }
        }

    }
}
