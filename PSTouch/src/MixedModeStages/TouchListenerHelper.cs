using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace RowItemTouchHelper
{
	/// <summary>
	/// Touch listener of a row's rearrange handle: a finger down on the handle starts dragging that row.
	/// </summary>
	public class TouchListenerHelper : Java.Lang.Object, View.IOnTouchListener
	{
		private readonly RecyclerView.ViewHolder ViewHolder;
		private readonly IOnStartDragListener DragStartListener;

		public TouchListenerHelper(RecyclerView.ViewHolder viewHolder, IOnStartDragListener dragStartListener)
		{
			ViewHolder = viewHolder;
			DragStartListener = dragStartListener;
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			if ((e.Action & MotionEventActions.Mask) == MotionEventActions.Down)
			{
				DragStartListener.OnStartDrag(ViewHolder);
			}
			return false;
		}
	}
}
