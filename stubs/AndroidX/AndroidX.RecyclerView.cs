// Stand-in for AndroidX.RecyclerView: the view, its adapter and holder types, and ItemTouchHelper's
// drags and swipes, as PSTouch calls them (binding the adapter's rows: Added/PSTouchMethodEditor.cs).
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The touch helper attached to the list, which takes its rows' drags and swipes.</summary>
        public ItemTouchHelper TouchHelper { get; internal set; }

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
        public const int Up = 1, Down = 2, Start = 4, End = 8;
        public const int ActionStateIdle = 0, ActionStateDrag = 2;
        readonly Callback callback;
        RecyclerView recyclerView;
        public ItemTouchHelper(Callback callback) { this.callback = callback; }

        public void AttachToRecyclerView(RecyclerView view) { recyclerView = view; view.TouchHelper = this; }

        /// <summary>The row being dragged.</summary>
        public RecyclerView.ViewHolder Dragging { get; private set; }
        public void StartDrag(RecyclerView.ViewHolder viewHolder) { Dragging = viewHolder; callback.OnSelectedChanged(viewHolder, ActionStateDrag); }

        /// <summary>Host: the finger takes the dragged row to position: OnMove with each row it passes as the target,
        /// as far as the callback's drag flags (up, down) let it go.</summary>
        public void MoveTo(int position)
        {
            int step = position < Dragging.AdapterPosition ? -1 : 1, flags = callback.GetMovementFlags(recyclerView, Dragging) >> 8;
            while (Dragging.AdapterPosition != position && (flags & (step < 0 ? Up : Down)) != 0)
            {
                var target = recyclerView.Rows.First(h => h.AdapterPosition == Dragging.AdapterPosition + step);
                if (!callback.OnMove(recyclerView, Dragging, target)) return;
                (target.AdapterPosition, Dragging.AdapterPosition) = (Dragging.AdapterPosition, target.AdapterPosition);
            }
        }

        /// <summary>Host: the finger lets the dragged row go.</summary>
        public void Release() { callback.ClearView(recyclerView, Dragging); Dragging = null; }

        /// <summary>Host: a finger swipes the row that holds view away towards its end, if the callback's swipe flags allow.</summary>
        public void Swipe(View view)
        {
            while (view.Parent != recyclerView) view = (View)view.Parent;
            var row = recyclerView.Rows.First(h => h.ItemView == view);
            if ((callback.GetMovementFlags(recyclerView, row) & End) == 0) return;
            callback.OnSwiped(row, End);
            callback.ClearView(recyclerView, row);
        }

        public abstract partial class Callback : Java.Lang.Object
        {
            /// <summary>The drag directions in the second byte, the swipe directions in the first.</summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => dragFlags << 8 | swipeFlags;
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual bool IsLongPressDragEnabled => true;
            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState) { }
            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
        }
    }
}
