/*
 * Loads the auxiliary input types from the settings string list as deserialized objects and writes
 * them back. The constructors load the list, then read the selected item and index from
 * AppSession.Settings. Each setter of the two selection properties writes its value straight back
 * to settings. Add, Clear and Remove change only the in-memory list, so SaveToSettings must follow
 * them for the change to be stored. SaveEditsToItem replaces one item and saves at once.
 */
using CalnoRen.AuxInput;
using System.Collections;
using System.Collections.Generic;

namespace com.calnoren.pstouch.AuxInput
{
	public class AuxiliaryInputCollection : IEnumerable
	{
		AuxiliaryInputType _auxInputSelected;
		int _auxInputSelectedIndex;

		List<AuxiliaryInputType> _items;

		/// <summary>
		/// The parameterless form reads the stored string list from AppSession.Settings.
		/// </summary>
		public AuxiliaryInputCollection() : this(AppSession.Settings.AuxInputTypes)
		{ }

		public AuxiliaryInputCollection(List<string> stringCollection)
		{
			FillList(stringCollection);
			// Assigning through the properties writes the values just read back to settings
			// unchanged.
			AuxInputSelected = AuxiliaryInputType.Deserialize(AppSession.Settings.AuxInputTypeSelected);
			AuxInputSelectedIndex = AppSession.Settings.AuxInputSelectedIndex;
		}

		public AuxiliaryInputType AuxInputSelected
		{
			get => _auxInputSelected;
			set
			{
				_auxInputSelected = value;
				AppSession.Settings.AuxInputTypeSelected = _auxInputSelected.Serialize();
			}
		}

		public int AuxInputSelectedIndex
		{
			get => _auxInputSelectedIndex;
			set
			{
				_auxInputSelectedIndex = value;
				AppSession.Settings.AuxInputSelectedIndex = _auxInputSelectedIndex;
			}
		}

		public void SaveEditsToItem(int itemIndex, AuxiliaryInputType auxItemEdited)
		{
			// An index outside the list throws ArgumentOutOfRangeException before anything is
			// saved.
			_items[itemIndex] = auxItemEdited;
			SaveToSettings();
		}

		public void SaveToSettings()
		{
			var stringList = new List<string>();
			for (int i = 0; i < _items.Count; ++i)
				stringList.Add(_items[i].Serialize());

			// The stored index is reused; one that no longer lies inside _items (after Clear or
			// Remove) falls back to the first item, and an empty list keeps the stored selection.
			AuxInputSelectedIndex = AppSession.Settings.AuxInputSelectedIndex < _items.Count ? AppSession.Settings.AuxInputSelectedIndex : 0;
			if (_items.Count > 0)
				AuxInputSelected = _items[AuxInputSelectedIndex];
			// The string list is stored only after the selection has been resolved against the
			// current items.
			AppSession.Settings.AuxInputTypes = stringList;
		}

		void FillList(List<string> items)
		{
			_items = new List<AuxiliaryInputType>();
			for (int i = 0; i < items.Count; ++i)
			{
				_items.Add(AuxiliaryInputType.Deserialize(items[i]));
			}
		}

		public void Add(AuxiliaryInputType item)
		{
			_items.Add(item);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public void Remove(int index)
		{
			_items.RemoveAt(index);
		}

		public IEnumerator<AuxiliaryInputType> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsReadOnly
		{
			get;
			private set;
		}
	}
}
