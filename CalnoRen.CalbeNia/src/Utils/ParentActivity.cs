namespace CalnoRen.CalbeNia.Utils
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using System.Collections.Generic;

    /// <summary>
    /// Used to extend the underlying Activity class with the feature to attach children to this activity.
    /// This is the basis behind the fragments as tabs framework.
    ///
    /// The following code can not be overriden because it is part of the implementation of the parnt and child
    /// OnCreate
    /// OnCreateOptionsMenu
    /// 
    /// The functionality can be exteneded by making use of accesor functions.
    /// For more details: http://developer.android.com/guide/components/activities.html
    /// </summary>
    public class ParentActivity : Activity, IParentActivity
    {
        /// <summary>
        /// Adds a child activity which will receive all lifecycle events that occur on the parent.
        /// </summary>
        /// <param name="childActivity">The child activity to add.</param>
        public void AddBackGroundActivity(ChildActivity childActivity)
        {
            // The parent must be set first, because the child's OnCreate may already call
            // RunOnUiThread or use ParentActivity.
            childActivity.ParentActivity = this;
            Children.Add(childActivity);
            // A child added after the parent's OnCreate still gets OnCreate, with the saved
            // bundle. A child added before it gets OnCreate from the parent's OnCreate only.
            if (created) {
                childActivity.OnCreate(bundle);
            }
        }

        /// <summary>
        /// List of all children attached to this activity.
        /// </summary>
        public List<ChildActivity> Children = new List<ChildActivity>();

        /// <summary>
        /// Holds the bundle passed to OnCreate so that children added later receive the same saved
        /// state.
        /// </summary>
        private Bundle bundle;

        /// <summary>
        /// True once OnCreate has run on this activity.
        /// </summary>
        private bool created;

        protected override void OnCreate(Bundle bundle)
        {
            // Every forwarding method calls the base method first, so children always see an event
            // after the activity has handled it.
            base.OnCreate(bundle);
            this.bundle = bundle;
            created = true;
            // Modifying Children inside a child's callback would throw during this enumeration.
            foreach (ChildActivity child in Children) {
                child.OnCreate(bundle);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            foreach (ChildActivity child in Children) {
                child.OnStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            foreach (ChildActivity child in Children) {
                child.OnResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            foreach (ChildActivity child in Children) {
                child.OnPause();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            foreach (ChildActivity child in Children) {
                child.OnStop();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (ChildActivity child in Children) {
                child.OnDestroy();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            foreach (ChildActivity child in Children)
            {
                child.OnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Every child gets the chance to add items, but the value returned comes from the base
        /// only.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var result = base.OnCreateOptionsMenu(menu);
            foreach (ChildActivity child in Children){
                child.OnCreateOptionsMenu(menu);
            }
            return result;
        }

        /// <summary>
        /// Children are asked only when the activity itself did not handle the item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var result = base.OnOptionsItemSelected(item);
            if (!result)
            {
                result = HandleMenuItemClick(item);
            }
            return result;
        }

        /// <summary>
        /// Children are tried in order of adding; the first one that returns true wins and later
        /// children are not called. Returns false when there are no children.
        /// </summary>
        private bool HandleMenuItemClick(IMenuItem item) {
            bool result = false;
            foreach (ChildActivity child in Children)
            {
                bool res = child.OnOptionsItemSelected(item);
                result = res;
                if (result == true)
                {
                    break;
                }
            }
            return result;
        }
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            foreach (ChildActivity child in Children)
            {
                child.OnNewIntent(intent);
            }
        }
    }
}
