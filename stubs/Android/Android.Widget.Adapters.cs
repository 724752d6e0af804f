// Stand-in for Mono.Android's adapter widgets (Android.Widget): AdapterView keeps its adapter and
// selection and raises ItemSelected/ItemClick; ArrayAdapter and BaseAdapter hold their items; Spinner,
// ListView, RadioGroup, ScrollView, ProgressBar keep their state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android's adapter widgets for a host that drives them without a screen. Setting an
    /// adapter on an AdapterView clears the selection and, unless a subclass overrides
    /// AdapterChanged as ListView does, selects item 0 of a non-empty adapter and posts
    /// ItemSelected to MainThread. A BaseAdapter's change notices run the same check. Pick,
    /// PerformItemClick, PerformItemLongClick and RadioGroup's hook on added RadioButtons stand in
    /// for user input.
    /// </summary>
    public enum SpinnerMode { Dialog = 0, Dropdown = 1 }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        event EventHandler changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => changed?.Invoke(this, EventArgs.Empty);
        public void NotifyDataSetInvalidated() => changed?.Invoke(this, EventArgs.Empty);
        internal void OnChanged(EventHandler h) => changed += h;
    }

    public abstract partial class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public partial class ArrayAdapter : BaseAdapter
    {
        protected readonly List<object> items;
        protected readonly Context context;
        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<object>()) { }
        /// <summary>
        /// The resource id is dropped: GetView makes or reuses a plain TextView, whereas Android
        /// inflates the given layout.
        /// </summary>
        protected ArrayAdapter(Context context, int resource, IEnumerable<object> objects) { this.context = context; items = objects.ToList(); }
        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
            => new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));
        /// <summary>
        /// Does nothing in this stub, whereas Android keeps this layout for the rows of the
        /// drop-down list.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(items[position]?.ToString());
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var tv = convertView as TextView ?? new TextView(context);
            tv.Text = items[position]?.ToString();
            return tv;
        }
        /// <summary>
        /// Matches by ToString text, and Add stores text, whereas Android's ArrayAdapter keeps the
        /// item itself and compares with equals.
        /// </summary>
        public int GetPosition(Java.Lang.Object item) => items.FindIndex(i => i?.ToString() == item?.ToString());
        public void Clear() { items.Clear(); NotifyDataSetChanged(); }
        public void Add(Java.Lang.Object item) { items.Add(item?.ToString()); NotifyDataSetChanged(); }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId, new List<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.Cast<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects.Cast<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, objects.Cast<object>()) { }
        public new T GetItem(int position) => (T)items[position];
        public int GetPosition(T item) => items.IndexOf(item);
        public void Add(T item) { items.Add(item); NotifyDataSetChanged(); }
        public void Insert(T item, int index) { items.Insert(index, item); NotifyDataSetChanged(); }
        public void Remove(T item) { items.Remove(item); NotifyDataSetChanged(); }
    }

    public abstract partial class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const int InvalidPosition = -1;

        public partial class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
            public bool Handled { get; set; } = true;
        }

        public partial class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
        }

    }

    public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adapter;
        int selected = InvalidPosition;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public virtual T Adapter
        {
            get => adapter;
            set
            {
                // A new adapter starts with no selection, as Android's does: the next selection raises ItemSelected.
                if (value != adapter) selected = InvalidPosition;
                adapter = value;
                (value as BaseAdapter)?.OnChanged((s, e) => AdapterChanged());
                AdapterChanged();
            }
        }

        /// <summary>A spinner selects its first item when given items, as Android's does (ItemSelected follows on the main thread).</summary>
        protected virtual void AdapterChanged() { if (adapter != null && adapter.Count > 0 && selected < 0) Select(0, true); }

        public int Count => adapter?.Count ?? 0;
        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => selected < 0 || adapter == null ? null : adapter.GetItem(selected);

        public virtual void SetSelection(int position) => Select(position, true);
        /// <summary>
        /// The animate flag is ignored here, whereas Android uses it to decide whether to animate
        /// the change.
        /// </summary>
        public void SetSelection(int position, bool animate) => Select(position, true);

        void Select(int position, bool post)
        {
            if (adapter == null || position < 0 || position >= adapter.Count || position == selected) { selected = adapter != null && position < adapter.Count ? position : selected; return; }
            selected = position;
            void raise() { if (selected == position) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, adapter.GetItemId(position))); }
            if (post) MainThread.Post(raise); else raise();
        }

        /// <summary>Host: the user picks item position (ItemSelected at once when it changes).</summary>
        public void Pick(int position)
        {
            if (position == selected) return;
            selected = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, adapter.GetItemId(position)));
        }

        /// <summary>Host: a tap on row position.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformItemLongClick(int position)
        {
            var e = new ItemLongClickEventArgs(false, this, null, position, adapter?.GetItemId(position) ?? position);
            ItemLongClick?.Invoke(this, e);
            return e.Handled;
        }
    }

    public abstract partial class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsSpinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        /// <summary>
        /// The mode is dropped, so every Spinner acts alike, whereas Android uses it to show the
        /// choices in a dialog or a drop-down.
        /// </summary>
        public Spinner(Context context, SpinnerMode mode) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class ListView : AdapterView<IListAdapter>
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected override void AdapterChanged() { }
    }


    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = -1;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton rb) rb.CheckedChange += (s, e) => { if (e.IsChecked) Check(rb.Id); };
        }

        public void Check(int id)
        {
            if (id == CheckedRadioButtonId) return;
            CheckedRadioButtonId = id;
            foreach (var rb in Children.OfType<RadioButton>()) rb.Checked = rb.Id == id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public void ClearCheck() => Check(-1);

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Neither scrolls nor moves focus and always returns true, whereas Android scrolls to the
        /// top or bottom and reports whether it handled the request.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    public enum FocusSearchDirection { Up = 33, Down = 130 }

    public partial class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
