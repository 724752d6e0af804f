/*
 * A spinner that shows CurrentRange values by name and reports the chosen CurrentRange through
 * CurrentRangeSelected. SetRanges must run before SetSelectedRange, because that method searches
 * Ranges. ClearRanges empties the list, so SetSelection then raises nothing. A selection made
 * through SetSelection raises the event, while SetSelectedRange is silent by default.
 */
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.Fragment.App;
using Java.Lang;
using CalnoRen;
using static com.calnoren.pstouch.MethodEditorDynamicallyGeneratedFields;

namespace com.calnoren.pstouch.Controls.Spinner
{
	public class RangeSpinner : Android.Widget.Spinner
	{
		protected RangeSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public RangeSpinner(Context context) : base(context) { }

		public RangeSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public RangeSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public RangeSpinner(Context context, IAttributeSet attrs, int defStyleAttr, Android.Widget.SpinnerMode mode) : base(context, attrs, defStyleAttr, mode) { }

		public RangeSpinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes, Android.Widget.SpinnerMode mode) : base(context, attrs, defStyleAttr, defStyleRes, mode) { }

		public RangeSpinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes, Android.Widget.SpinnerMode mode, Android.Content.Res.Resources.Theme popupTheme) : base(context, attrs, defStyleAttr, defStyleRes, mode, popupTheme) { }

		public RangeSpinner(Context context, Android.Widget.SpinnerMode mode) : base(context, mode) { }

		internal List<CurrentRange> Ranges { get; set; } = null;
		public ArrayAdapter<string> SetRanges(List<CurrentRange> ranges)
		{
			// A null list throws ArgumentNullException before the adapter is replaced. The
			// returned adapter is the one now set on the spinner.
			Ranges = ranges ?? throw new ArgumentNullException();

			ArrayAdapter<string> adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem, GetSupportedRangeNames(ranges));
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			Adapter = adapter;
			return adapter;
		}

		public void ClearRanges()
		{
			Ranges = null;
			ArrayAdapter<string> adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			Adapter = adapter;
		}

		public event EventHandler<CurrentRange> CurrentRangeSelected;
		void OnCurrentRangeSelected(CurrentRange cr) => CurrentRangeSelected?.Invoke(this, cr);

		protected override void Dispose(bool disposing)
		{
			// Dropping subscribers here keeps the disposed view from holding references to them.
			CurrentRangeSelected = null;
			base.Dispose(disposing);
		}

		public override void SetSelection(int position)
		{
			base.SetSelection(position);

			// The event fires only when position indexes Ranges. For example, with three ranges
			// positions 0 to 2 raise it, while -1 or 3 only move the base selection.
			if (Ranges != null && Ranges.Count > position && position >= 0) OnCurrentRangeSelected(Ranges[position]);
		}

		public void SetSelectedRange(CurrentRange cr, bool silent = true)
		{
			// Finds the first index whose range is equal by ==. With ranges a, b, c and cr equal
			// to b, this gives 1. When nothing matches, the selection stays as it was.
			var index = Ranges.Select((r, i) => new { r, i }).Where(obj => obj.r == cr).Select(obj => (int?)obj.i).FirstOrDefault();
			if (index == null) return;

			// The base call skips the override above, so the event is raised here only when silent
			// is false.
			base.SetSelection(index.Value);
			if (!silent) OnCurrentRangeSelected(cr);
		}
	}
}
