namespace CalnoRen.CalbeNia.Utils
{
    /// <summary>
    /// An activity that child activities can be attached to; it forwards its lifecycle events to
    /// them (ParentActivity, ParentTabActivity).
    /// </summary>
    public interface IParentActivity
    {
        /// <summary>
        /// Adds a child activity which will receive all lifecycle events that occur on the parent.
        /// </summary>
        void AddBackGroundActivity(ChildActivity childActivity);
    }
}
