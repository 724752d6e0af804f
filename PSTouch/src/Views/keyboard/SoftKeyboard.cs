/*
 * Opens and closes the soft keyboard for EditTexts of an activity and handles their keys. Each
 * field registered through EditTextAttachSoftKeyboard is stored with its activity, opens the
 * keyboard when it gains focus and shares one key listener. On key up, Back moves focus to the
 * editor layout while KeyBoardOpened is true, and Enter moves focus to the next enabled field.
 * KeyBoardOpened is only a flag set by OpenSoftKeyboard and CloseSoftKeyboard, not read from the
 * system.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace com.calnoren.pstouch.Views.keyboard
{
    public class SoftKeyboard<T> where T : Activity
    {
        private LinearLayout KeyboardViewContainer;
        private readonly T mHostActivity;
        public SoftKeyBoardOnKeyListenerHandler SoftKeyboardOnKeyActionListener;
        private View Layout;
        /// <summary>
        /// Screen y of the layout's bottom edge, measured only once, in the constructor.
        /// </summary>
        private int LayoutBottom;
        private readonly InputMethodManager Im;
        private readonly int[] Coords;
        public bool KeyBoardOpened;
        /// <summary>
        /// When set, the next registered field that gains focus moves its cursor to the end of its
        /// text, and the flag is cleared.
        /// </summary>
        public bool FocusingAfterNextPress;
        /// <summary>
        /// While true, focus changes of registered fields neither move the cursor nor open the
        /// keyboard.
        /// </summary>
        public bool IgnoreFocusChangeAnaysisInput;

        /// <summary>
        /// The container is looked up by id in the host activity; the layout's position is read
        /// here, so it reflects the layout as it is at construction.
        /// </summary>
        public SoftKeyboard(View layout, InputMethodManager im, T host)
        {
            KeyboardViewContainer = host.FindViewById<LinearLayout>(Resource.Id.method_editor_keyboard_containerLayout)!;
            mHostActivity = host;
            Layout = layout;
            Im = im;
            Coords = new int[2];
            LayoutBottom = GetLayoutCoordinates();
            
            SoftKeyboardOnKeyActionListener = new SoftKeyBoardOnKeyListenerHandler(this); 
        }


        public void OpenSoftKeyboard(View view)
        {
            // Set before the request, and set even if the system does not show the keyboard; flag
            // 0 passes no show options.
            KeyBoardOpened = true;

            Im.ShowSoftInput(view, 0); 

        }

        /// <summary>
        /// Android device can have multiple Keyboard as for Samsung -> Google IME / Samsung Keyboard - changing the order in Settings results in the device to use either Google Keyboard or Samsung Keyboard
        /// </summary>
        public (bool isGboard, bool isSamsungKeyboard) CheckIfGboard()
        {
            // A null list is treated as empty, which gives (false, false).
            var enabledKeyboardList = Im.EnabledInputMethodList ?? new List<InputMethodInfo>();

            var subType = Im.CurrentInputMethodSubtype;
            foreach (var inputMethod in enabledKeyboardList)
            {

                for (var i = 0; i < inputMethod.SubtypeCount; i++)
                {
                    var subtypeAt = inputMethod.GetSubtypeAt(i);

                    // An input method counts as current when one of its subtypes has the same name
                    // resource as the current subtype. Only the two service names checked here
                    // return early; other matches keep searching.
                    if (subType != null && subtypeAt != null && subType.NameResId == subtypeAt.NameResId)
                    {
                        var serviceName = inputMethod.ServiceName;
                        if (serviceName == "com.android.inputmethod.latin.LatinIME") return (true, false);

                        if (serviceName == "com.samsung.android.honeyboard.service.HoneyBoardService") return (false, true);
                    }
                }
            }

            return (false, false);
        }


        /// <summary>
        /// Focus moves to viewToFocus first. The hide request uses its window token, or the decor
        /// view's token of MethodEditorActivity when no view is given.
        /// </summary>
        public void CloseSoftKeyboard(View? viewToFocus = null)
        {
            KeyBoardOpened = false;

            viewToFocus?.RequestFocus();


            InputMethodManager imm = (InputMethodManager)AppSession.MethodEditorActivity.GetSystemService(Activity.InputMethodService)!;
            
            var windowToken = viewToFocus?.WindowToken ?? AppSession.MethodEditorActivity.Window?.DecorView?.WindowToken;
            imm.HideSoftInputFromWindow(windowToken, 0);
        }


        private int GetLayoutCoordinates()
        {
            Layout.GetLocationOnScreen(Coords);
            return Coords[1] + Layout.Height;
        }


        /// <summary>
        /// The key listener uses this map to find a field's activity; a key event from a view not
        /// registered here throws KeyNotFoundException.
        /// </summary>
        internal Dictionary<View, Activity> SoftkeyBoardEditTexts = new Dictionary<View, Activity>();

        /// <summary>
        /// registers an EditText so that the soft keyboard appears when it receives the focus
        /// </summary>

        public void EditTextAttachSoftKeyboard(EditText editText, Activity activity, InputTypes inputType)
        {
            // A view registered twice keeps its first activity, but the focus handler and key
            // listener are attached again on every call.
            if (!SoftkeyBoardEditTexts.ContainsKey(editText))
                SoftkeyBoardEditTexts.Add(editText, activity);

            editText.FocusChange += EdittextOnFocusChange;
            editText.InputType = inputType;

            editText.SetOnKeyListener(SoftKeyboardOnKeyActionListener.SoftKeyBoardOnKeyListenerInstance);
        }


        private void EdittextOnFocusChange(object? sender, View.FocusChangeEventArgs focusChangeEventArgs)
        {
            if (!IgnoreFocusChangeAnaysisInput && focusChangeEventArgs.HasFocus)
            {
                if (FocusingAfterNextPress)
                {
                    var myEditText = (EditText)sender;
                    // Moves the cursor after the last character.
                    myEditText.SetSelection(myEditText.Text.Length);     // set cursor to back end of string 
                    FocusingAfterNextPress = false;   // if this variable was set to True before -> reset it
                }

                if (!KeyBoardOpened)
                    OpenSoftKeyboard((EditText)sender);

            }
        }


        public class SoftKeyBoardOnKeyListenerHandler
        {
            public readonly SoftKeyBoardOnKeyListener SoftKeyBoardOnKeyListenerInstance;

            public SoftKeyBoardOnKeyListenerHandler(SoftKeyboard<T> softKeyboard)
            {
                SoftKeyBoardOnKeyListenerInstance = new SoftKeyBoardOnKeyListener(softKeyboard);
            }


            public class SoftKeyBoardOnKeyListener : Java.Lang.Object, View.IOnKeyListener
            {
                private SoftKeyboard<T> _softKeyboard;


                public SoftKeyBoardOnKeyListener(SoftKeyboard<T> softKeyboard)
                {
                    _softKeyboard = softKeyboard;
                }

                /// <summary>
                /// Only key-up events are handled; key-down and other keys return false and pass
                /// on. e is used without a null check.
                /// </summary>
                public bool OnKey(View v, Keycode keyCode, KeyEvent? e)
                {
                    if (e.Action == KeyEventActions.Up)
                    {
                        // When back key pressed the layout is requested to get the focus (to close the soft keyboard) 
                        if (keyCode == Keycode.Back)
                        {
                            // Back is consumed only while the keyboard is marked open; focus then
                            // moves to the editor layout. Otherwise it passes on to the activity.
                            if (_softKeyboard.KeyBoardOpened)
                            {
                                // The activity of the field is looked up in the map and its editor
                                // layout takes the focus, which is how the field loses focus.
                                _softKeyboard.SoftkeyBoardEditTexts[v].FindViewById(Resource.Id.methodEditorFirstLevelLayout)!.RequestFocus();
                                return true;
                            }
                            
                            return false;
                        }

                        // when enter pressed the next EditText gets the Focus (and the enter key is not propagated any further)
                        if (keyCode == Keycode.Enter)
                        {
                            Activity activity = _softKeyboard.SoftkeyBoardEditTexts[v];
                            
                            // Searches downward within the editor layout and skips EditTexts that
                            // are disabled. The search stops when the next view is null or not a
                            // disabled EditText, and Enter is consumed even when no next view is
                            // found.
                            var nextView = FocusFinder.Instance.FindNextFocus(activity.FindViewById<ViewGroup>(Resource.Id.methodEditorFirstLevelLayout)!, v,
                                FocusSearchDirection.Down);
                            while (nextView is EditText && !nextView.Enabled) 
                                nextView = FocusFinder.Instance.FindNextFocus(activity.FindViewById<ViewGroup>(Resource.Id.methodEditorFirstLevelLayout)!, nextView,
                                    FocusSearchDirection.Down);

                            nextView?.RequestFocus();

                            return true;
                        }
                    }

                    return false;
                }
            }
        }
    }
}
