using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace RowItemTouchHelper
{
	public interface IItemTouchHelperAdapter
	{
		// To calculate position after item drag
		bool OnItemMove(int fromPosition, int toPosition);

		// To calculate position after item delete
		void OnItemDismiss(int position);
		/// <summary>
		/// Called once when the drag ends, after any number of OnItemMove calls.
		/// </summary>
		void OnItemDropped();
	}

	public interface IItemTouchHelperViewHolder
	{
		// To change background color when item is selected by finger
		void OnItemSelected();

		// To reset background color when finger move away from tools
		void OnItemClear();
	}

	public interface IOnStartDragListener
	{
		// To call drag event
		void OnStartDrag(RecyclerView.ViewHolder viewHolder);
	}
}
