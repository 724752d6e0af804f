// Stand-in for the AndroidX.RecyclerView member PSTouch's method editor (001-B) calls: a holder's
// position in its adapter, set when the holder is bound (-1 while unbound).
namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView
    {
        public abstract partial class ViewHolder
        {
            public int AdapterPosition { get; set; } = -1;
        }
    }
}
