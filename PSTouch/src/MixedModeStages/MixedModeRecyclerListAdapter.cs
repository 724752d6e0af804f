/*
 * A RecyclerView adapter for the stages of a mixed-mode method. Each row shows its number and
 * title, then a content area rebuilt on every bind from the stage's input rows. Each input row
 * gets a label or checkbox, an optional value box, a units label, and for current rows of
 * ConstantI stages a current-range spinner, followed by a hidden error row. Drag and swipe arrive
 * through the IItemTouchHelperAdapter callbacks. Edits and reorders call back into
 * MethodEditorActivity for validation.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using com.calnoren.pstouch.Controls.Spinner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static com.calnoren.pstouch.MethodEditorDynamicallyGeneratedFields;
using RowItemTouchHelper;

namespace com.calnoren.pstouch.MixedModeStages
{
	public class MixedModeRecyclerListAdapter : RecyclerView.Adapter, IItemTouchHelperAdapter
	{
		/// <summary>
		/// Raised with the stage's index before it is taken out of the list.
		/// </summary>
		public event StageRemovedEventHandler StageRemoved;
		public delegate void StageRemovedEventHandler(int stageIndex);
		void OnStageRemoved(int stageIndex) => StageRemoved?.Invoke(stageIndex);

		readonly Context _context;

        /// <summary>
        /// ItemCount and binding both read this list, so a change made directly to it needs a
        /// Notify call to show.
        /// </summary>
        public ObservableCollection<StageItem> MixedModeStagesList;
		IOnStartDragListener DragStartListener;
		Activity Activity;
		/// <summary>
		/// Holds the adapter of the most recently built current-range spinner; each new one
		/// overwrites it.
		/// </summary>
		public ArrayAdapter<string> AdapterCRSpinnerOCP;

        public MixedModeRecyclerListAdapter(Activity activity)
		{
			// The cast requires the activity to be a MethodEditorActivity, otherwise
			// InvalidCastException is thrown.
			DragStartListener = (MethodEditorActivity)activity;
			MixedModeStagesList = new ObservableCollection<StageItem>();
			Activity = activity;
		}

		// Crud operations
		public void AddItem(StageItem item)
		{
			MixedModeStagesList.Add(item);
			NotifyDataSetChanged();

			TechniqueStagesRecyclerView.Invalidate();
		}

		public void RemoveItem(StageItem item)
		{
			// The index comes from the shared adapter's list while the item is still in it. If the
			// same item appears twice, the event fires twice, both times with the first index that
			// IndexOf finds.
			foreach (var listItem in MethodEditorDynamicallyGeneratedFields.MixedModeRowsRecyclerAdapter.MixedModeStagesList)
			{
				if (item == listItem)
				{
					OnStageRemoved(MethodEditorDynamicallyGeneratedFields.MixedModeRowsRecyclerAdapter.MixedModeStagesList.IndexOf(item));
				}
			}

			// Remove takes out only the first occurrence.
			MixedModeStagesList.Remove(item);
			NotifyDataSetChanged();

			TechniqueStagesRecyclerView.Invalidate();
		}

        /// <summary>
        /// No notification is sent here, so the caller must refresh the view.
        /// </summary>
        public void ClearItems() => MixedModeStagesList.Clear();

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// attachToRoot is false because the RecyclerView adds the row view itself.
			var itemView = LayoutInflater.From(parent.Context)
									   .Inflate(Resource.Layout.rowItem_mixedmode_stage, parent, false);

			return new ItemViewHolder(itemView);
		}

		public class ItemViewHolder : RecyclerView.ViewHolder, IItemTouchHelperViewHolder
		{
			public TextView TxtStageTitle;
            public ImageView ImgRearrangeIcon;
            ImageView _imgDeleteStage;
			public ImageView ImgDeleteStage
			{
				get => _imgDeleteStage;
				set
				{
					// Unhooking from the previous view before hooking the new one keeps a single
					// delete handler per holder.
					if (_imgDeleteStage != null) _imgDeleteStage.Touch -= ImgDeleteStageOnTouch;
					_imgDeleteStage = value;
					_imgDeleteStage.Touch += ImgDeleteStageOnTouch;
				}
			}
            public LinearLayout LayoutRowContent;
			public View _itemView;

			DateTime BtnDeleteLastPressedTime;

			public ItemViewHolder(View itemView) : base(itemView)
			{
				_itemView = itemView;

				TxtStageTitle = itemView.FindViewById<TextView>(Resource.Id.txt_StageTitle);
				ImgRearrangeIcon = itemView.FindViewById<ImageView>(Resource.Id.img_rearrange);
				ImgDeleteStage = itemView.FindViewById<ImageView>(Resource.Id.img_deleteStage);
				LayoutRowContent = ItemView.FindViewById<LinearLayout>(Resource.Id.layout_rowContent);
			}

			void ImgDeleteStageOnTouch(object sender, View.TouchEventArgs touchEventArgs)
			{
				if (touchEventArgs.Event.Action == MotionEventActions.Down)
				{
					BtnDeleteLastPressedTime = DateTime.Now;
				}
				else if (touchEventArgs.Event.Action == MotionEventActions.Up)
				{
					// Deletion happens only when the Milliseconds part of the time since Down is
					// at most 500. For example, an Up 300 ms after Down deletes the row, and one
					// 700 ms after returns. AdapterPosition indexes the shared adapter's list.
					if ((DateTime.Now - BtnDeleteLastPressedTime).Milliseconds > 500) return;

                    // Delete row
					MethodEditorDynamicallyGeneratedFields.MixedModeRowsRecyclerAdapter.RemoveItem(MethodEditorDynamicallyGeneratedFields.MixedModeRowsRecyclerAdapter.MixedModeStagesList[AdapterPosition]);
                }
			}

			public void OnItemSelected()
			{
				// Change background color if select the item
				_itemView.SetBackgroundColor(Color.LightGray);
			}

			public void OnItemClear()
			{
				// Change background color if unselect the item
				_itemView.SetBackgroundColor(Color.Transparent);
			}
		}

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            System.Diagnostics.Debug.WriteLine("Binding");
            ItemViewHolder item = (ItemViewHolder)holder;
            // Numbering is one-based: position 0 with title T shows "1: T".
            item.TxtStageTitle.Text = (position + 1) + ": " + MixedModeStagesList[position].StageTitle;
            

            // A fresh listener is set on every bind, replacing the one left on a recycled holder.
            item.ImgRearrangeIcon.SetOnTouchListener(new RowItemTouchHelper.TouchListenerHelper(item, DragStartListener));
            CreateInputRowsForStage(item, position);
        }

		public void CreateInputRowsForStage(ItemViewHolder item, int position)
		{
			var MixedModeStage = MixedModeStagesList[position];
			var RowList = MixedModeStage.SettingsInputList;
			// Fills the {0} slot of the limit checkbox labels.
			var Column5Input = "Proceed";
			// Stages is indexed by the same position, so the method's stages must stay in the same
			// order as MixedModeStagesList.
			bool isGalvanostatic = ((CalnoRen.Techniques.MixedMode)AppSession.MethodForEditor).Stages[position].MethodIsGalvanostatic; // controls if units are uA or V

			var rowsList = new List<LinearLayout>();

			// Build rows
			foreach (var inputRow in MixedModeStage.StageInputRowItems)
			{
				var rowInputField = MethodEditorDynamicallyGeneratedFields.InputFieldDic[inputRow.InputType];
				// Compared by label text. Only the Current row of a ConstantI stage qualifies, and
				// only that row gets the spinner column.
				var IsPotentialLimit = MixedModeStage.StageType == CalnoRen.Techniques.MixedMode.EnumMixedModeStageType.ConstantI
											&& rowInputField.Label == InputFieldDic[MethodEditorDynamicallyGeneratedFields.enumInput.Current].Label;
				
				// Row
				var currentRow = new LinearLayout(Activity);
				currentRow.Orientation = Orientation.Horizontal;

				// Column 2
				LinearLayout column2 = new LinearLayout(Activity);
				column2.Orientation = Orientation.Horizontal;

				LinearLayout.LayoutParams layoutParamsColumn2 = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
				// The column weights add up to 0.45 + 0.25 + 0.1 + 0.25 = 1.05 for the spinner row
				// and 0.65 + 0.25 + 0.1 + 0 = 1.0 for every other row.
				layoutParamsColumn2.Weight = IsPotentialLimit ? 0.45f: 0.65f;
				if (rowInputField.Parameter == enumInput.LimitMinValue || rowInputField.Parameter == enumInput.LimitMaxValue ||
					rowInputField.Parameter == enumInput.EdcVsPrevious || rowInputField.Parameter == enumInput.IAppliedVsPrevious)
				{
					var checkbox = new CheckBox(Activity);
					var checkboxLayoutParams = new ViewGroup.LayoutParams(
							ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					// Every cell gets the same 7 and 8 top and bottom padding through PxToDp,
					// rounded, so the columns line up.
					checkbox.SetPadding(0, Convert.ToInt32(Math.Round(AppSession.PxToDp(7))), 0, Convert.ToInt32(Math.Round(AppSession.PxToDp(8))));
					if (rowInputField.Parameter == enumInput.LimitMinValue || rowInputField.Parameter == enumInput.LimitMaxValue)
					{
						inputRow.CbUseLimitValue = checkbox;
						checkbox.Text = string.Format(rowInputField.Label, Column5Input, isGalvanostatic ? "E" : "I");
					}
					else if (rowInputField.Parameter == enumInput.EdcVsPrevious || rowInputField.Parameter == enumInput.IAppliedVsPrevious)
					{
						inputRow.CbPrevious = checkbox;
						checkbox.Text = rowInputField.Label;
						// The previous-value row is hidden on the first stage and shown on later
						// ones.
						currentRow.Visibility = position > 0 ? ViewStates.Visible : ViewStates.Gone;
					}

					checkbox.CheckedChange += ((MethodEditorActivity)Activity).InputFieldOnCheckedChanged;
					column2.AddView(checkbox, checkboxLayoutParams);
				}
				else
				{
					// Label column
					var labelColumn = new TextView(Activity);
					var layoutParamsColumn1 = new ViewGroup.LayoutParams(
							ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					labelColumn.SetPadding(0, Convert.ToInt32(Math.Round(AppSession.PxToDp(7))), 0, Convert.ToInt32(Math.Round(AppSession.PxToDp(8))));
					labelColumn.Text = rowInputField.Label;
					column2.AddView(labelColumn, layoutParamsColumn1);
				}
				column2.Invalidate();

				// Column 3
				LinearLayout column3 = new LinearLayout(Activity);
				column3.Orientation = Orientation.Horizontal;
				LinearLayout.LayoutParams layoutParamsColumn3 = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
				layoutParamsColumn3.Weight = 0.25f;

				// Value Column
				if (rowInputField.DataType == InputType.Integer || rowInputField.DataType == InputType.Decimal || rowInputField.DataType == 0)
				{
					var valueColumn = new EditText(Activity);
					var layoutParamsColumn5 = new ViewGroup.LayoutParams(
							ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
					valueColumn.SetPadding(0, Convert.ToInt32(Math.Round(AppSession.PxToDp(7))), 0, Convert.ToInt32(Math.Round(AppSession.PxToDp(8))));
					valueColumn.SetSingleLine(true);
					if (rowInputField.DataType == InputType.Decimal)
					{
						// Decimal fields accept a sign and a decimal point. Integer fields use
						// ClassNumber alone and accept digits only.
						valueColumn.InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber;
					}
					else if (rowInputField.DataType == InputType.Integer)
					{
						valueColumn.InputType = Android.Text.InputTypes.ClassNumber;
					}

					// Stored on the input row, replacing any box left from an earlier bind.
					inputRow.TextInput = valueColumn;
					valueColumn.TextChanged += ((MethodEditorActivity)Activity).InputFieldOnTextChanged;

                    // The soft keyboard is attached with the same input type as the box.
                    AppSession.SoftKeyboard.EditTextAttachSoftKeyboard(valueColumn, AppSession.MethodEditorActivity, valueColumn.InputType);
					column3.AddView(valueColumn, layoutParamsColumn5);
				}
				column3.Invalidate();

				// Column 4
				var column4 = new LinearLayout(Activity);
				column4.Orientation = Orientation.Horizontal;
				var layoutParamsColumn4 = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
				layoutParamsColumn4.Weight = 0.1f;

				// Units column
				var unitsColumn = new TextView(Activity);
				var layoutParamsColumn6 = new ViewGroup.LayoutParams(
						ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				unitsColumn.SetPadding(0, Convert.ToInt32(Math.Round(AppSession.PxToDp(7))), 0, Convert.ToInt32(Math.Round(AppSession.PxToDp(8))));

				if (IsPotentialLimit)
				{
					unitsColumn.TextAlignment = TextAlignment.Center;
				}

				if (rowInputField.Parameter == enumInput.LimitMinValue || rowInputField.Parameter == enumInput.LimitMaxValue)
				{
					// Limit rows show the unit of the other quantity: V when the stage is
					// galvanostatic and uA when it is not.
					unitsColumn.Text = isGalvanostatic ? "V" : "uA";
				}
				else
				{
					unitsColumn.Text = rowInputField.Unit;
				}

				column4.AddView(unitsColumn, layoutParamsColumn6);
				column4.Invalidate();

				// Column 5 for CR range selection
				var column5 = new LinearLayout(Activity);
				column5.Orientation = Orientation.Horizontal;
				var layoutParamsColumn7 = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
				// A zero weight leaves column 5 with no share of the row's width unless it holds
				// the spinner.
				layoutParamsColumn7.Weight = IsPotentialLimit ? 0.25f : 0f;
				if (IsPotentialLimit)  // spinner only for E applied
				{
					// If potential
					var CRSpinner = new RangeSpinner(Activity);
					CRSpinner.Id = View.GenerateViewId();
					var CRSpinnerLayoutParams = new ViewGroup.LayoutParams(
							ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					CRSpinner.SetPadding(0, Convert.ToInt32(Math.Round(AppSession.PxToDp(7))), 0, Convert.ToInt32(Math.Round(AppSession.PxToDp(8))));
					AdapterCRSpinnerOCP = CRSpinner.SetRanges(SupportedAppliedRanges);
					
					column5.AddView(CRSpinner, CRSpinnerLayoutParams);
					inputRow.CRSpinner = CRSpinner;
					// Revalidation hangs on the spinner's ItemSelected event, not on
					// CurrentRangeSelected.
					CRSpinner.ItemSelected += Column4InputCROnItemSelected;
				}
				

				// Create wrapper columns and add to row
				currentRow.AddView(column2, layoutParamsColumn2);
				currentRow.AddView(column3, layoutParamsColumn3);
				currentRow.AddView(column4, layoutParamsColumn4);
				currentRow.AddView(column5, layoutParamsColumn7);
				rowsList.Add(currentRow);

				// Error row
				var errorRow = new LinearLayout(Activity);                
                // The error row starts hidden and becomes visible only if ErrorText is non-empty
                // at bind time. Its text view is handed to the input row, and no text is set on it
                // here.
                errorRow.Visibility = ViewStates.Gone;
                errorRow.SetPadding(0, Convert.ToInt32(Math.Round(AppSession.PxToDp(7))), 0, Convert.ToInt32(Math.Round(AppSession.PxToDp(8))));

                var errorColumn = new LinearLayout(Activity);
				var errorColumnLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

				TextView errorTextView = new TextView(Activity);
				var errorTextViewLayoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				errorTextView.SetTextColor(Color.Red);
				inputRow.TextViewError = errorTextView;
				if (!string.IsNullOrEmpty(inputRow.ErrorText))
				{
					errorRow.Visibility = ViewStates.Visible;
				}
				errorColumn.AddView(errorTextView, errorTextViewLayoutParams);
				errorRow.AddView(errorColumn, errorColumnLayoutParams);
				rowsList.Add(errorRow);
				// Every bind appends its error views, and nothing in this class removes them.
				MethodEditorDynamicallyGeneratedFields.MixedModeValidationRows.Add(errorTextView);

				// Clear and populate content rows in order
				item.LayoutRowContent.RemoveAllViews();
				foreach (var row in rowsList)
				{
					var weirdoLayout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					// Each row gets a 20 bottom margin, converted with PxToDp and rounded.
					weirdoLayout.BottomMargin = Convert.ToInt32(Math.Round(AppSession.PxToDp(20))); // Creating bottom margins
					item.LayoutRowContent.AddView(row, weirdoLayout);
				}
			}
		}


        /// <summary>
        /// Revalidation is skipped while the activity is still loading a method.
        /// </summary>
        void Column4InputCROnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
			// If the CR band is changed within a step just revalidate
            if (!((MethodEditorActivity)Activity).MethodLoading)
			{
                ((MethodEditorActivity)Activity).ValidateMethod();
			}
        }

        /// <summary>
        /// Follows the same loading guard as the spinner handler.
        /// </summary>
        void Column2InputOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!((MethodEditorActivity)Activity).MethodLoading)
            {
                ((MethodEditorActivity)Activity).ValidateMethod();
            }
        }

        public void OnItemDismiss(int position)
		{
			// The item at position is removed by equality, so the first equal item goes.
			// StageRemoved is not raised on this path.
			MixedModeStagesList.Remove(MixedModeStagesList[position]);
			NotifyDataSetChanged();
			((MethodEditorActivity)Activity).ValidateMethod();
		}

		public bool OnItemMove(int fromPosition, int toPosition)
		{
			// Move shifts the items in between by one. NotifyItemMoved only animates, so the "n:"
			// labels stay stale until OnItemDropped rebinds every row.
			MixedModeStagesList.Move(fromPosition, toPosition);
			NotifyItemMoved(fromPosition, toPosition);
			// Every move is accepted.
			return true;
		}

		public void OnItemDropped()
		{
			NotifyDataSetChanged();
			((MethodEditorActivity)Activity).ValidateMethod();
		}

		public override int ItemCount => MixedModeStagesList.Count;
	}
}
