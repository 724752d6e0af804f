// Stand-in for the AndroidX.RecyclerView members PSTouch's method editor calls: a holder's
// position in its adapter (-1 while unbound); the adapter and layout manager of a RecyclerView, which
// shows one bound holder's view a row: after the adapter is set or reports a change, the rows are made
// and bound again on the main thread's next turn, as Android's next layout pass does.
using Android.Content;
using Android.StandIn;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView
    {
        public abstract partial class ViewHolder
        {
            public int AdapterPosition { get; set; } = -1;
        }

        Adapter adapter;
        LayoutManager layoutManager;
        bool bindPending;
        internal readonly System.Collections.Generic.List<ViewHolder> Rows = new();

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter value)
        {
            if (adapter != null) adapter.Changed -= OnAdapterChanged;
            adapter = value;
            if (adapter != null) adapter.Changed += OnAdapterChanged;
            OnAdapterChanged(this, System.EventArgs.Empty);
        }

        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        void OnAdapterChanged(object sender, System.EventArgs e)
        {
            if (bindPending) return;
            bindPending = true;
            MainThread.Post(Bind);
        }

        void Bind()
        {
            bindPending = false;
            RemoveAllViews();
            Rows.Clear();
            for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.AdapterPosition = i;
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
                Rows.Add(holder);
            }
        }
    }

    /// <summary>A vertical list's layout manager: the stand-in keeps the rows in adapter order and measures nothing.</summary>
    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}
