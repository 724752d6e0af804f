using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CalnoRen.AuxInput
{
    /// <summary>
    /// Represents the available auxiliary input configurations in the application.
    /// </summary>
    public class AuxiliaryInputCollection : ICollection<AuxiliaryInputType>
    {
        /// <summary>
        /// The list and the selection are persisted separately, in AuxInputTypes and
        /// AuxInputTypeSelected. Changes to the list reach settings only through SaveToSettings.
        /// </summary>
        private AuxiliaryInputType _auxiliaryInputSelected;
        private List<AuxiliaryInputType> _collection;
        private int _count;
        private bool _isReadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuxiliaryInputCollection"/> class.
        /// </summary>
        /// <param name="stringCollection">The string collection to create auxiliary input types from.</param>
        public AuxiliaryInputCollection(StringCollection stringCollection)
        {
            // The list is loaded before the selection. The selection is read from its own setting,
            // not matched against the list.
            LoadAuxiliaryInputCollection(stringCollection);
            // Assigning through the property re-serializes the stored selection and saves settings
            // on every construction.
            AuxInputSelected = CalnoRen.AuxInput.AuxiliaryInputType.Deserialize(CalnoRen.Windows.Properties.Settings.Default.AuxInputTypeSelected);
            // Subscribed after the first assignment, so that assignment does not reach the
            // handler. From here on, Settings.Default keeps a reference to this instance.
            CalnoRen.Windows.Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Default control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the selected-type setting is reflected. Other settings are ignored.
            if (e.PropertyName == "AuxInputTypeSelected")
            {
                // Replaces the selection with a freshly deserialized object, not the instance that
                // was assigned.
                _auxiliaryInputSelected = CalnoRen.AuxInput.AuxiliaryInputType.Deserialize(CalnoRen.Windows.Properties.Settings.Default.AuxInputTypeSelected);
            }
        }

        /// <summary>
        /// Gets or sets the currently selected auxiliary input.
        /// </summary>
        /// <value>The auxiliary input selected.</value>
        public AuxiliaryInputType AuxInputSelected
        {
            get { return _auxiliaryInputSelected; }
            set 
            { 
                // The value must not be null, since Serialize is called on it. Writing the setting
                // raises PropertyChanged, so the handler then swaps the field for a deserialized
                // copy.
                _auxiliaryInputSelected = value;
                CalnoRen.Windows.Properties.Settings.Default.AuxInputTypeSelected = _auxiliaryInputSelected.Serialize();
                // Every assignment saves all user settings at once.
                CalnoRen.Windows.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Saves the current collection to the applications settings.
        /// </summary>
        public void SaveToSettings()
        {
            StringCollection stringCollection = new StringCollection();
            foreach (AuxiliaryInputType type in _collection)
            {
                // Entries equal to the selection are written from the selected object, so its
                // state wins over the list's copy.
                if (type.Equals(_auxiliaryInputSelected))
                {
                    stringCollection.Add(_auxiliaryInputSelected.Serialize());
                }
                else
                {
                    stringCollection.Add(type.Serialize());
                }
            }

            // Saves the selection first. The following Save then stores the list.
            AuxInputSelected = _auxiliaryInputSelected;
            CalnoRen.Windows.Properties.Settings.Default.AuxInputTypes = stringCollection;
            CalnoRen.Windows.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Loads the auxiliary input types from string collection of serialized auxiliary input types.
        /// </summary>
        /// <param name="stringCollection">The string collection.</param>
        private void LoadAuxiliaryInputCollection(StringCollection stringCollection)
        {
            // Replaces any existing list. A null collection throws, and an empty one gives an
            // empty list.
            _collection = new List<AuxiliaryInputType>();

            foreach (string str in stringCollection)
            {
                _collection.Add(AuxiliaryInputType.Deserialize(str));
            }
        }

        #region IEnumerable<AuxiliaryInputType> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<AuxiliaryInputType> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection<AuxiliaryInputType> Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
        public void Add(AuxiliaryInputType item)
        {
            // Changes stay in memory until SaveToSettings is called.
            _collection.Add(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </summary>
        public void Clear()
        {
            _collection.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"></see> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
        /// <returns>
        /// true if item is found in the <see cref="T:System.Collections.Generic.ICollection`1"></see>; otherwise, false.
        /// </returns>
        public bool Contains(AuxiliaryInputType item)
        {
            return _collection.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(AuxiliaryInputType[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(AuxiliaryInputType item)
        {
            return _collection.Remove(item);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.
        /// </returns>
        public int Count
        {
            get { return _collection.Count; }
        }

        /// <summary>
        /// Sets the count.
        /// </summary>
        /// <value>The count.</value>
        private void SetCount(int value)
        {
            _count = value;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
        }

        /// <summary>
        /// Sets the is read only.
        /// </summary>
        /// <value>The is read only.</value>
        private void SetIsReadOnly(bool value)
        {
            _isReadOnly = value;
        } 

        #endregion
    }
}
