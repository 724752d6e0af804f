// Stand-in for AndroidX.RecyclerView: the view, its adapter and holder types, and ItemTouchHelper's
// drag start, as 001 calls them (binding the adapter's rows: Added/PSTouchMethodEditor.cs).
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public abstract partial class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public event System.EventHandler Changed;
            public void NotifyDataSetChanged() => Changed?.Invoke(this, System.EventArgs.Empty);
            public void NotifyItemMoved(int fromPosition, int toPosition) => Changed?.Invoke(this, System.EventArgs.Empty);
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
        }

        public abstract partial class LayoutManager : Java.Lang.Object { }
    }

    public partial class ItemTouchHelper : Java.Lang.Object
    {
        readonly Callback callback;
        public ItemTouchHelper(Callback callback) { this.callback = callback; }

        /// <summary>The row being dragged.</summary>
        public RecyclerView.ViewHolder Dragging { get; private set; }
        public void StartDrag(RecyclerView.ViewHolder viewHolder) => Dragging = viewHolder;

        public abstract partial class Callback : Java.Lang.Object { }
    }
}
