using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Data
{
    public class DataSet : System.IDisposable, System.Collections.Generic.IEnumerable<DataArray>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly List<DataArray> arrays;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _IsFinished;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int nDataAdded = 0;

        /// <summary>
        ///  The constructor of the DataSet class. Creates an empty list of DataArrays that can be filled with data. Only use this if for some reason you wish to construct a custom DataSet. 
        ///  <note type="caution">The library uses more advanced constructors that are omitted here.</note>
        /// </summary>
        public DataSet()
        {
            arrays = new List<DataArray>();
            _IsFinished = false;
        }

        /// <summary>
        /// Internal constructor that creates a new <see cref="CalnoRen.Data.DataSet"/> from the given <see cref="CalnoRen.DataFiles.JsonBag"/>.
        /// </summary>
        /// <param name="bag">Json bag to get the data from.</param>
        /// <param name="coreVersion">Version of the library that created the jsonbag.</param>
        public DataSet(CalnoRen.DataFiles.JsonBag bag, Version coreVersion)
        {
            arrays = new List<DataArray>();

            // Arrays are rebuilt in their stored order, and each one's type is read from its own
            // bag.
            CalnoRen.DataFiles.JsonBag[] arrayBags = bag.GetValueArray<CalnoRen.DataFiles.JsonBag>(KeyValuePart.Values.ToString());
            for (int i = 0; i < arrayBags.Length; i++)
                arrays.Add(DataArray.FromJsonBag(arrayBags[i], coreVersion, DataArray.GetArrayType(arrayBags[i])));

            // A set loaded from stored data receives no more points, so it starts out finished.
            _IsFinished = true;
        }

        /// <summary>
        /// Alternative to the MultipleArraysNewDataAdded Event: alerts observers of the incoming new data.
        /// </summary>
        /// Use this event to update your plot on addition to data set.
        public event DataArray.NewDataAddedEventHandler MultipleArraysNewDataAdded;

        /// <summary>
        /// Raises the <see cref="MultipleArraysNewDataAdded"/> event.
        /// </summary>
        /// <param name="nNewValues">The number of values that were added. The event is only raised once per measurement point.</param>
        protected virtual void OnMultipleArraysNewDataAdded(int nNewValues)
        {
            // The event args carry the running total before this call, so they give the index of
            // the first new point. For example, after 10 points, adding 3 reports (10, 3) and
            // leaves the counter at 13. The counter advances even when nobody is listening, so
            // later listeners still get correct start indices.
            if (MultipleArraysNewDataAdded != null)
                MultipleArraysNewDataAdded(this, new ArrayDataAddedEventArgs(nDataAdded, nNewValues));
            nDataAdded += nNewValues;
        }

        /// <summary>
        /// Gets the maxium number of points in any data array in this dataset.
        /// </summary>
        public int NPoints
        {
            // Arrays can differ in length, so the longest one counts, hidden arrays included. For
            // arrays of 5 and 8 points this gives 8. Max throws on an empty sequence, which is why
            // an empty set returns 0 explicitly.
            get { return (arrays.Count > 0) ? arrays.Max(x => x.Count) : 0; }
        }

        /// <summary>
        /// Gets a value that indicates whether this dataset is finished.
        /// </summary>
        public bool IsFinished => _IsFinished;

        /// <summary>
        /// Finishes this dataset.
        /// </summary>
        public void Finish()
        {
            foreach (DataArray da in this)
                da.Finish();
            // Detaching every listener means later OnNewDataAdded calls raise no event, although
            // the point counter keeps advancing.
            MultipleArraysNewDataAdded = null;
            _IsFinished = true;
        }

        #region json

        /// <summary>
        /// Asynchronously parses a Json object and fills the given DataSet with all its data.
        /// </summary>
        /// <param name="reader">The JsonReader instance to use to get the data.</param>
        /// <param name="created">The dataset to add data to.</param>
        /// <param name="coreVersion">Version of the library that created the Json object.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>The parsed <see cref="CalnoRen.Data.DataSet"/> object.</returns>
        internal static async System.Threading.Tasks.Task<DataSet> ReadFromJsonAsync(Newtonsoft.Json.JsonReader reader, DataSet created, Version coreVersion, System.Threading.CancellationToken cancellationToken)
        {
            await JsonReaderExtensions.ReadEnumPropertiesAsync<KeyValuePart>(reader, async (key) =>
            {
                // Only the Values property is turned into data. Arrays are appended to the given
                // set's list, so arrays it already holds are kept ahead of the loaded ones.
                if (key == KeyValuePart.Values)
                    await JsonReaderExtensions.ReadListAsync<DataArray>(reader, created.arrays,
                        async () => await DataArray.FromJsonBagAsync(reader, coreVersion, cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
            }, true).ConfigureAwait(false);

            // A set that was read from JSON is complete, so it is marked finished, as the JsonBag
            // constructor does.
            created._IsFinished = true;

            return created;
        }

        /// <summary>
        /// Asynchronously writes the complete dataset to the provided <see cref="Newtonsoft.Json.JsonWriter"/>.
        /// </summary>
        /// <param name="jw">The JSON writer to use to write to.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>A task-indicator that the writing has finished.</returns>
        public virtual async Task ToJsonWriterAsync(Newtonsoft.Json.JsonWriter jw, CancellationToken cancellationToken)
        {
            // The type name goes first so readers can choose which class to build before reaching
            // the values.
            await JsonWriteHelpers.WritePropertyAsync<string>(jw, DisplayProperty.Type.ToString(), GetType().ToString(), cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WriteArrayAsync(jw, KeyValuePart.Values.ToString(), WriteArraysAsync, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a <see cref="CalnoRen.DataFiles.JsonBag"/> with all the data in this data set.
        /// </summary>
        /// <returns>The <see cref="CalnoRen.DataFiles.JsonBag"/> that represents this <see cref="CalnoRen.Data.DataSet"/>.</returns>
        public virtual DataFiles.JsonBag ToJsonBag()
        {
            DataFiles.JsonBag bag = new DataFiles.JsonBag();
            bag[DisplayProperty.Type.ToString()] = GetType().ToString();
            bag[KeyValuePart.Values.ToString()] = arrays.Select(x => x.ToJsonBag()).ToArray();
            return bag;
        }

        /// <summary>
        /// Creates a new <see cref="CalnoRen.Data.DataSet"/> from the given <see cref="CalnoRen.DataFiles.JsonBag"/>.
        /// </summary>
        /// <param name="bag">Json bag to get the data from.</param>
        /// <param name="coreVersion">Version of the library that created the jsonbag.</param>
        /// <returns>The <see cref="CalnoRen.Data.DataSet"/> that was created.</returns>
        public static DataSet FromJsonBag(DataFiles.JsonBag bag, Version coreVersion)
        {
            string name = bag.GetValue<string>(KeyValuePart.Type.ToString());
            Type createType = Type.GetType(name);
            // A type that resolves but does not derive from DataSet is rejected before it is
            // instantiated. The created type must have a public (JsonBag, Version) constructor,
            // like the one on this class, or CreateInstance throws.
            if (createType != null && !typeof(DataSet).IsAssignableFrom(createType))
                throw new InvalidCastException();
            return (DataSet)Activator.CreateInstance(createType, bag, coreVersion);
        }

        /// <summary>
        /// Creates a new <see cref="DataSet"/> from the given <see cref="CalnoRen.DataFiles.JsonBag"/>, using the given serializer.
        /// </summary>
        /// <param name="jr">The JsonReader to use to read the data from.</param>
        /// <param name="coreVersion">Version of the library that created the jsonbag.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>A <see cref="Task"/> that returns a <see cref="CalnoRen.Data.DataSet"/> that was created.</returns>
        public static async Task<DataSet> FromJsonBagAsync(Newtonsoft.Json.JsonReader jr, Version coreVersion, CancellationToken cancellationToken)
        {
            // Everything before the Type property is skipped, so the type name must appear before
            // the values. ToJsonWriterAsync writes it first for this reason.
            await JsonReaderExtensions.SkipUntilTokenAsync(jr, Newtonsoft.Json.JsonToken.StartObject).ConfigureAwait(false);
            await JsonReaderExtensions.SkipPropertiesAsync<KeyValuePart>(jr, KeyValuePart.Type).ConfigureAwait(false);
            var fullName = await jr.ReadAsStringAsync().ConfigureAwait(false);
            // Only the last dot-separated segment is matched, so the namespace in the stored name
            // is ignored. "CalnoRen.Data.DataSetEIS" selects the DataSetEIS case.
            var name = fullName.Split('.').Last();
            DataSet created;
            switch (name)
            {
                case "DataSet":
                    created = await ReadFromJsonAsync(jr, new DataSet(), coreVersion, cancellationToken).ConfigureAwait(false);
                    break;
                case "DataSetCommon":
                    created = await ReadFromJsonAsync(jr, new DataSetCommon(), coreVersion, cancellationToken).ConfigureAwait(false);
                    break;
                case "DataSetEIS":
                    // DataSetEIS is created by its own reader rather than through
                    // ReadFromJsonAsync.
                    created = await DataSetEIS.DataSetEISFromJson(jr, coreVersion, cancellationToken).ConfigureAwait(false);
                    break;
                // Any type name other than the three handled here fails the whole read.
                default:
                    throw new IndexOutOfRangeException();
            }
            return created;
        }
        #endregion

        #region internal stuff

        internal void AddArray(DataArrayType arrayType, DataArray dataArray, bool hidden)
        {
            AddArray((int)arrayType, dataArray, hidden);
        }

        internal void AddArray(int arrayType, DataArray dataArray, bool hidden)
        {
            // Hidden state and type are set before the array joins the list, so no lookup ever
            // sees it half configured.
            dataArray.Hidden = hidden;
            dataArray.SetArrayType(arrayType);
            arrays.Add(dataArray);
        }

        #endregion

        #region data set access

        /// <summary>
        /// Adds a new type of data to the dataset.
        /// </summary>
        /// <param name="newArray">Array object to add.</param>
        public DataArray AddDataArray(DataArray newArray)
        {
            // Unlike AddArray, this leaves the array's Hidden flag and type as they are.
            arrays.Add(newArray);
            return newArray;
        }

        /// <summary>
        /// Gets the last data array with type set to the given <paramref name="arrayType"/>.
        /// </summary>
        /// <param name="arrayType">Type of array to get.</param>
        /// <returns>The last array that contains the data for <paramref name="arrayType"/>.</returns>
        public DataArray GetLastOfType(DataArrayType arrayType)
        {
            return GetLastOfType((int)arrayType);
        }

        /// <summary>
        /// Gets the last data array with type set to the given <paramref name="arrayType"/>.
        /// </summary>
        /// <param name="arrayType">Type of array to get.</param>
        /// <returns>The last array that contains the data for <paramref name="arrayType"/>.</returns>
        public DataArray GetLastOfType(int arrayType)
        {
            // Returns null when no array has this type. Hidden arrays are included.
            return arrays.FindLast(x => x.ArrayType == arrayType);
        }

        /// <summary>
        /// Gets all the data arrays in this data set.
        /// </summary>
        /// <returns>A <see cref="DataArray"/> with all the data.</returns>
        public DataArray[] GetDataArrays()
        {
            // Hidden arrays are left out here, but the typed overloads and the lookups below
            // include them. ToArray returns a new array, so changing the result does not change
            // the set.
            return arrays.Where(a => !a.Hidden).ToArray();
        }

        /// <summary>
        /// Gets all the data arrays in this data set that are of the given type.
        /// </summary>
        /// <param name="arrayType">Type of array.</param>
        /// <returns>A <see cref="DataArray"/> with all the data.</returns>
        public DataArray[] GetDataArrays(DataArrayType arrayType)
        {
            return GetDataArrays((int)arrayType);
        }

        /// <summary>
        /// Gets all the data arrays in this data set that are of the given type.
        /// </summary>
        /// <param name="arrayType">Type of array.</param>
        /// <returns>A <see cref="DataArray"/> with all the data.</returns>
        public DataArray[] GetDataArrays(int arrayType)
        {
            // Hidden arrays of this type are included.
            return arrays.Where(a => a.ArrayType == arrayType).ToArray();
        }

        /// <summary>
        /// Resets the update index of all the data arrays.
        /// </summary>
        internal void RefreshArrays()
        {
            foreach (DataArray array in arrays)
                array.ResetUpdateIndex();
        }

        /// <summary>
        /// Signals all the data arrays that new data has been added, so they don't have to calculate all the values all the time.
        /// </summary>
        /// <param name="nNewValues">The number of new values.</param>
        public virtual void OnNewDataAdded(int nNewValues)
        {
            // Every array is told about the new points before listeners are notified, so handlers
            // see arrays that are already up to date.
            foreach (DataArray a in arrays)
                a.OnNewDataAdded(nNewValues);

            OnMultipleArraysNewDataAdded(nNewValues);
        }

        /// <summary>
        /// Signals all the <paramref name="arrays"/> that they were added, so they don't have to calculate all the values all the time.
        /// </summary>
        /// <param name="nNewValues">The number of new values.</param>
        /// <param name="arrays">The arrays for which it added new values.</param>
        public virtual void OnNewDataAdded(int nNewValues, List<DataArray> arrays)
        {
            foreach (DataArray a in arrays)
                if (a != null)
                    a.OnNewDataAdded(nNewValues);

            OnMultipleArraysNewDataAdded(nNewValues);
        }

        /// <summary>
        /// Remove the data at index <paramref name="index"/> from all arrays.
        /// </summary>
        /// <param name="index">Index to remove.</param>
        public void RemoveDataPointFromAllArrays(int index)
        {
            foreach (DataArray da in arrays)
                da.Remove(da[index]);
        }

        /// <summary>
        /// Removes all arrays of type <paramref name="arrayType"/> from this dataset.
        /// </summary>
        /// <param name="arrayType">The type to remove.</param>
        public void RemoveType(DataArrayType arrayType)
        {
            RemoveType((int)arrayType);
        }

        /// <summary>
        /// Removes all arrays of type <paramref name="arrayType"/> from this dataset.
        /// </summary>
        /// <param name="arrayType">The type to remove.</param>
        public void RemoveType(int arrayType)
        {
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // array into slot i. For example, with types [A, B, B, C], removing B stays at index 1
            // twice before moving on to C.
            for (int i = 0; i < arrays.Count; )
            {
                if (arrays[i].ArrayType == arrayType)
                    arrays.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Returns whether or not this data set contains an array type of type <paramref name="arrayType"/>.
        /// </summary>
        /// <param name="arrayType">The type to check.</param>
        /// <returns>Whether or not an array with type <paramref name="arrayType"/> exists.</returns>
        public bool ContainsArrayType(DataArrayType arrayType)
        {
            return ContainsArrayType((int)arrayType);
        }

        /// <summary>
        /// Returns whether or not this data set contains an array type of type <paramref name="arrayType"/>.
        /// </summary>
        /// <param name="arrayType">The type to check.</param>
        /// <returns>Whether or not an array with type <paramref name="arrayType"/> exists.</returns>
        public bool ContainsArrayType(int arrayType)
        {
            // Hidden arrays count as present.
            return arrays.Find(a => a.ArrayType == arrayType) != null;
        }
        #endregion

        #region IList<DataArray> implementation.

        IEnumerator<DataArray> IEnumerable<DataArray>.GetEnumerator()
        {
            // This is the list's own enumerator, so adding or removing arrays while enumerating,
            // including inside Finish, throws InvalidOperationException.
            return arrays.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return arrays.GetEnumerator();
        }

        /// <summary>
        /// Clears this dataset by calling Dispose on all <see cref="CalnoRen.Data.DataArray"/>s and removing them from the internal <see cref="System.Collections.Generic.List{DataArray}"/>.
        /// </summary>
        public void Clear()
        {
            // Arrays are disposed before the list is emptied. Remove and RemoveAt take arrays out
            // without disposing them.
            foreach (DataArray item in arrays)
                item.Dispose();
            arrays.Clear();
        }

        /// <summary>
        /// Tests if the dataset contains the <paramref name="item"/>.
        /// </summary>
        /// <param name="item">Item to look for.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Contains(DataArray item)
        {
            return arrays.Contains(item);
        }

        /// <summary>
        /// Finds the index of <paramref name="item"/>.
        /// </summary>
        /// <param name="item">Item to look for.</param>
        /// <returns>The index of <paramref name="item"/> if found, else -1.</returns>
        public int IndexOf(DataArray item)
        {
            return arrays.IndexOf(item);
        }

        /// <summary>
        /// Copies all the items to the given <paramref name="array"/>. Starts at index <paramref name="arrayIndex"/>.
        /// </summary>
        /// <param name="array">Array to copy to.</param>
        /// <param name="arrayIndex">index in _array to start at.</param>
        public void CopyTo(DataArray[] array, int arrayIndex)
        {
            arrays.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the given <paramref name="item"/> from this dataset.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True if it was removed, false if not.</returns>
        public bool Remove(DataArray item)
        {
            return arrays.Remove(item);
        }

        /// <summary>
        /// Gets the amount of items in this dataset.
        /// </summary>
        public int Count => arrays.Count;

        /// <summary>
        /// Gets a value that indicates whether this set is read-only. Always returns false.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Call this on disposal!
        /// </summary>
        public void Dispose()
        {
            // This only detaches listeners. The arrays are neither disposed nor removed; Clear
            // does that.
            MultipleArraysNewDataAdded = null;
        }

        /// <summary>
        /// Inserts a data array into the collection of data arrays in this data set.
        /// </summary>
        /// <param name="index">The index to insert.</param>
        /// <param name="item">The <see cref="CalnoRen.Data.DataArray"/> to be inserted.</param>
        public void Insert(int index, DataArray item)
        {
            arrays.Insert(index,item);
        }

        /// <summary>
        /// Removes an item at the specified index.
        /// </summary>
        /// <param name="index">The index at which to remove the item.</param>
        public void RemoveAt(int index)
        {
            arrays.RemoveAt(index);
        }
        #endregion

        #region force json
        /// <summary>
        /// Asynchronously writes all the data arrays of this data set to the given JsonWriter.
        /// </summary>
        /// <param name="jw">The JsonWriter to serialize to.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>A <see cref="System.Threading.Tasks.Task"/> that represents the asynchronous operation.</returns>
        private async Task WriteArraysAsync(Newtonsoft.Json.JsonWriter jw, CancellationToken cancellationToken)
        {
            foreach (DataArray array in arrays)
                await JsonWriteHelpers.WriteObjectAsync(jw, string.Empty, (w, c) => array.ToJsonWriterAsync(w, c), cancellationToken).ConfigureAwait(false);
        }
        #endregion
    }
}
