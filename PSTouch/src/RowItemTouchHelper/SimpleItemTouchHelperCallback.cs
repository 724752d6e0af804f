using AndroidX.RecyclerView.Widget;

namespace RowItemTouchHelper
{
	/// <summary>
	/// Callback of the touch helper of a row list: hands the helper's drags and swipes to the list's adapter and its
	/// picked-up and let-go row to the row's holder. Rows are dragged up and down from their handle (not by a long
	/// press) and swiped away to either side.
	/// </summary>
	public class SimpleItemTouchHelperCallback : ItemTouchHelper.Callback
	{
		private readonly IItemTouchHelperAdapter Adapter;

		public SimpleItemTouchHelperCallback(IItemTouchHelperAdapter adapter)
		{
			Adapter = adapter;
		}

		public override bool IsLongPressDragEnabled => false;

		public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			return MakeMovementFlags(ItemTouchHelper.Up | ItemTouchHelper.Down, ItemTouchHelper.Start | ItemTouchHelper.End);
		}

		public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
		{
			return Adapter.OnItemMove(viewHolder.AdapterPosition, target.AdapterPosition);
		}

		public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
		{
			Adapter.OnItemDismiss(viewHolder.AdapterPosition);
		}

		public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
		{
			if (actionState != ItemTouchHelper.ActionStateIdle)
			{
				((IItemTouchHelperViewHolder)viewHolder).OnItemSelected();
			}
			base.OnSelectedChanged(viewHolder, actionState);
		}

		public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			base.ClearView(recyclerView, viewHolder);
			((IItemTouchHelperViewHolder)viewHolder).OnItemClear();
			Adapter.OnItemDropped();
		}
	}
}
