namespace CalnoRen.CalbeNia.Utils
{
    using Android.OS;
    using Android.App;
    using Android.Content;
    using Android.Views;
    using Java.Lang;

    /// <summary>
    /// Base class for child activity of a parent activity. An activity can be a child of any class that implements IParentActivity.
    /// Override the virtual methods that have the same name as the methods of regular Activities (e.g. OnCreate).
    /// The parent activity forwards its lifecycle events to all of its children.
    /// </summary>
    public abstract class ChildActivity
    {
        //Reference to the parent activity
        public Activity ParentActivity;

        /// <summary>
        /// Called when the activity is first created. This is where you should do all of your normal
        /// static set up: create views, bind data to lists, etc. This method also provides you with
        /// a Bundle containing the activity's previously frozen state, if there was one.
        /// 
        /// 
        /// You can call this from a derived class after you have performed your own initialization.
        /// The base class refers to Activity instead of Child
        /// </summary>
        /// <param name="bundle">(https://android.googlesource.com/platform/frameworks/base/+/refs/heads/sdk-release/core/java/android/os/Bundle.java) Bundle object that contains the activity's previously frozen state if there was one.
        /// Otherwise null
        /// </param>
        public virtual void OnCreate(Bundle bundle) { }


        /// <summary>
        /// Called after OnCreate, or after onRestart when  the activity had been stopped, but is now again being displayed to the user
        /// </summary>
        public virtual void OnStart() { }

        /// <summary>
        /// Called when the activity will start interacting with the user.  At this point your activity is at
        /// the top of the activity stack, with user input going to it.
        ///
        ///You can call this from a derived class after you have done your own work 
        ///The base class refers to the Activity instead of the Child
        /// </summary>
        public virtual void OnResume() { }

        /// <summary>
        /// Called as part of the activity lifecycle when an activity is going into the
        /// background, but has not (yet) been killed.  The counterpart to
        /// onResume().
        ///When activity B is launched, activity A's onPause() is called. 
        ///When activity B is destroyed A's onResume() is called.
        ///This is an indicator that an other activity was launched and that the current one might be killed if needed.
        ///
        /// You can call this from a derived class after you have done your own work 
        /// The base class refers to the Activity instead of the Child
        /// </summary>
        public virtual void OnPause() { }

        /// <summary>
        /// 
        /// Called when you are no longer visible to the user.  You will next
        /// receive either {@link #onRestart}, {@link #onDestroy}, or nothing,
        /// depending on later user activity.
        /// 
        /// <p>Note that this method may never be called, in low memory situations.
        /// </summary>
        public virtual void OnStop() { }

        /// <summary>
        /// The final call you receive before your
        /// activity is destroyed.  This can happen either because the
        /// activity is finishing (someone called {@link Activity#finish} on
        /// it, or because the system is temporarily destroying this
        /// instance of the activity to save space.  You can distinguish
        /// between these two scenarios with the {@link
        /// Activity#isFinishing} method.   * </ul>
        /// 
        /// <p>Note: do not count on this method being called as a place for
        /// saving data! For example, if an activity is editing data in a content
        /// provider, those edits should be committed in either {@link #onPause} or
        /// {@link #onSaveInstanceState}, not here.  This method is usually implemented to
        /// free resources like threads that are associated with an activity, so
        /// that a destroyed activity does not leave such things around while the
        /// rest of its application is still running.
        /// </summary>
        public virtual void OnDestroy() { }

        /// <summary>
        /// Corresponding function of <see cref="Activity.OnActivityResult(int, Result, Intent)"/>
        /// for child activities. Must be overriden in child class to receive result.
        /// </summary>
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }



        /// <summary>
        /// Corresponding function of <see cref="Activity.OnCreateOptionsMenu(IMenu)"/>
        /// for child activities. Must be overriden in child class to receive result.
        /// </summary>
        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            // Returning false means the child adds no menu items; ParentActivity ignores this
            // value and returns only the base result.
            return false;
        }
        /// <summary>
        /// Corresponding function of <see cref="Activity.OnOptionsItemSelected(IMenuItem)"/>
        /// for child activities. Must be overriden in child class to receive result.
        /// </summary>
        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            // Returning false lets the parent try the next child; the first child returning true
            // stops the search, so a child that handles an item must return true.
            return false;
        }

        /// <summary>
        ///  This is called for activities that set launchMode  "singleTop" in their package
        ///  , called when the activity was not destroyed 
        /// </summary>
        public virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// Needs ParentActivity to be set, which AddBackGroundActivity does before calling
        /// OnCreate; calling this earlier fails because the field is still null.
        /// </summary>
        public void RunOnUiThread(IRunnable action) => ParentActivity.RunOnUiThread(action);

        /// <summary>
        /// Same rule as the IRunnable overload: usable only after the child has been attached to a
        /// parent.
        /// </summary>
        public void RunOnUiThread(System.Action action) => ParentActivity.RunOnUiThread(action);
    }
}
