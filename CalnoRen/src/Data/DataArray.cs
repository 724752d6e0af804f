/*
 * Holds an ordered list of IDataValue readings with a unit, a description and an integer array
 * type, and passes the IList operations straight to that list. Producers append values and then
 * call OnNewDataAdded with how many were added; this extends the cached min and max and tells
 * NewDataAdded subscribers the start index and count. Finish ends that phase: it fires Finished,
 * drops all handlers and recomputes min and max over the whole list. Arrays are saved to JSON as a
 * JsonBag or through a JsonWriter. They are read back either through a bag constructor, or by
 * FromJsonBagAsync, which collects fields into a DataArrayInfo and chooses a derived array by its
 * short type name.
 */
using System.Collections;
using System.Collections.Generic;
using CalnoRen.DataFiles;
using CalnoRen.Units;
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using CalnoRen.Core;
using Newtonsoft.Json;
using CalnoRen.Calculations;
using System.Threading.Tasks;

namespace CalnoRen.Data
{
    /// <summary>
    /// A series of data values of a single type and unit.
    /// </summary>
    public class DataArray : IList<IDataValue>, IDisposable
    {
        /// <summary>
        /// Receives the index of the first newly reported value and the number of values reported,
        /// both packed in ArrayDataAddedEventArgs by OnNewDataAdded.
        /// </summary>
        public delegate void NewDataAddedEventHandler(object sender, ArrayDataAddedEventArgs e);

        /// <summary>
        /// Handlers are held in a private delegate so that Finish and Dispose can drop every
        /// subscriber by setting it to null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NewDataAddedEventHandler _newDataAdded = null;
        /// <summary>
        /// Raised when new data has been added.
        /// </summary>
        public event NewDataAddedEventHandler NewDataAdded
        {
            // Adding after Finish is allowed, but no later call of OnNewDataAdded is made by this
            // class itself, and a further Finish would clear the handler again.
            add { _newDataAdded += value; }
            remove { _newDataAdded -= value; }
        }

        /// <summary>
        /// Occurs when this data array has finished.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<DataArray> _finished = null;
        /// <summary>
        /// Raised when the data array is finished.
        /// </summary>
        public event Action<DataArray> Finished
        {
            // Finish invokes and then nulls this delegate, so each subscriber hears about
            // finishing at most once per Finish call.
            add { _finished += value; }
            remove { _finished -= value; }
        }

        /// <summary>
        /// Of these descriptions, EnsureUnit uses only CURRENT_DESCRIPTION and
        /// POTENTIAL_DESCRIPTION, as case-sensitive substrings of Description.
        /// </summary>
        public const string TIME_DESCRIPTION = "time"; 
        public const string POTENTIAL_DESCRIPTION = "potential"; 
        public const string CURRENT_DESCRIPTION = "current"; 
        public const string AUX_DESCRIPTION = "aux"; 
        public const string TEMPERATURE_DESCRIPTION = "temperature";
        public const string LOG_CURRENT_DESCRIPTION = "log current";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CalnoRen.Units.Unit _unit;

        /// <summary>
        /// The backing list for every IList member. SetValues can replace it with a caller's list,
        /// which is then shared rather than copied.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<IDataValue> Values;

        /// <summary>
        /// Full type name of the IDataValue class the array is meant to hold. Serialisation prefers
        /// the runtime type of the first value and falls back to this string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _dataValueTypeStr;

        /// <summary>
        /// Indicates whether data is finished and arrays don't recieve additional data anymore. 
        /// </summary>
        public bool IsFinished = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _description;

        /// <summary>
        /// Stays -1 when no constructor or reader supplies a type. GetValues treats one specific
        /// value of it specially.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _type = -1;
        /// <summary>
        /// Position of the first value not yet reported through NewDataAdded. OnNewDataAdded
        /// advances it, and ResetUpdateIndex puts it back to 0.
        /// </summary>
        protected int _nextUpdateIndex = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _hidden = false;
        /// <summary>
        /// The value of the Open Circuit Potential measurement that preceded this data.
        /// </summary>
        public float OCPValue = float.NaN;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="unit"></param>
        /// <param name="type"></param>
        public DataArray(string description, Unit unit, int type)
        {
            // This constructor always sets the value type string to GenericValue, whatever the
            // values added later turn out to be.
            _type = type;
            _description = description;
            Values = new List<IDataValue>();
            _dataValueTypeStr = typeof(GenericValue).ToString();
            SetUnit(unit);
        }

        /// <summary>
        /// Forwards the enum as its integer value, so DataArrayType.None (if it is 0) passes here
        /// without the check that the string-typed constructor makes.
        /// </summary>
        public DataArray(string description, Unit unit, DataArrayType type) : this(description, unit, (int)type)
        {
        }

        public DataArray(string description, Unit unit, string dataValueTypeStr, int type)
            : this()
        {
            // Only this constructor rejects a None type. It chains to the parameterless
            // constructor so that Values exists before anything else runs.
            if (type == (int)DataArrayType.None)
                throw new InvalidOperationException("Array type must be specified");

            _type = type;
            _description = description;
            _dataValueTypeStr = dataValueTypeStr;
            SetUnit(unit);
        }

        /// <summary>
        /// Recreates a DataArray object from its JSON serialisation.
        /// </summary>
        /// <param name="bag"></param>
        public DataArray(JsonBag bag, Version coreVersion)
        {
            // When the bag has an Index key it takes priority over ArrayType, and GetArrayType
            // maps such bags to DataArrayType.None.
            if (bag.Keys.Contains(DataArrayField.Index.ToString()))
                _type = bag.GetValue<int>(DataArrayField.Index.ToString());
            else
                _type = bag.GetValue<int>(DataArrayField.ArrayType.ToString());

            _description = bag.GetValue<string>(DataArrayField.Description.ToString());
            SetUnit(CalnoRen.Units.Unit.FromJsonBag(bag.GetValue<JsonBag>(DataArrayField.Unit.ToString()), coreVersion));
            _dataValueTypeStr = bag.GetValue<string>(DataArrayField.DataValueType.ToString());
            Values = new List<IDataValue>();
            // ValuesFromBag is virtual, so a derived type's override runs here, before that
            // derived constructor's own body.
            ValuesFromBag(bag.GetValueArray<JsonBag>(DataArrayField.DataValues.ToString()), coreVersion);

            if (bag.ContainsKey(DataArrayField.OCPValue.ToString()))
            {
                OCPValue = bag.GetValue<float>(DataArrayField.OCPValue.ToString());
            }

            if (bag.ContainsKey(DataArrayField.Hidden.ToString()))
            {
                Hidden = bag.GetValue<bool>(DataArrayField.Hidden.ToString());
            }

            // Finishing here computes min and max over the loaded values. Any handlers a derived
            // constructor attaches afterwards are not fired by this call.
            Finish();
        }

        private protected DataArray()
        {
            // Leaves the type at -1 and the unit and descriptions null until a derived constructor
            // or SetUnit fills them.
            Values = new List<IDataValue>();
        }

        private protected DataArray(DataArrayInfo arr)
        {
            // ReadPropertyAsync stores the Index field through SetFirstIndex and the ArrayType
            // field through SetCount, so Index wins, then ArrayType, else -1. A present but null
            // Index becomes -1 too.
            _type = arr.GetFirstIndex() ?? arr.GetCount() ?? _type;
            _description = arr.GetLabel();
            SetUnit(arr.GetUnit());
            SetValues(arr.GetValues());
            _dataValueTypeStr = arr.GetFormat();
            // OCPValue and Hidden keep their defaults (NaN and false) when the info carries
            // nothing. This constructor does not call Finish; FromJsonBagAsync does that
            // afterwards.
            OCPValue = arr.GetScale() ?? OCPValue;
            Hidden = arr.GetIsSigned() ?? Hidden;
        }

        /// <summary>
        /// Flags the data array (and its associated channels) as hidden and unavailable, typically meaning that its data should not be displayed on the graph.
        /// </summary>
        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        /// <summary>
        /// Should be called when all data is measured or calculated and array is finished.
        /// </summary>
        public virtual void Finish()
        {
            // Registered Finished handlers see IsFinished already true when they run.
            IsFinished = true;
            _finished?.Invoke(this); //fires the finished event
            // Clearing both delegates after the invoke releases subscribers, so a finished array
            // keeps no references to listeners.
            _newDataAdded = null;
            _finished = null;

            // Recomputing over the full list replaces any partial result built up by
            // UpdateMinMaxValues. For an empty array both become 0.0 through the count-zero guard.
            _maxValue = GetMaxValue(0, Count);
            _minValue = GetMinValue(0, Count);
        }
        internal void ResetUpdateIndex()
        {
            // After a reset, the next OnNewDataAdded reports from index 0 again, and
            // UpdateMinMaxValues recomputes min and max from scratch instead of extending them.
            _nextUpdateIndex = 0;
        }

        /// <summary>
        /// Method to throw off new fit of curve data event.
        /// </summary>
        /// <param name="nNewValuesAdded"></param>
        public virtual void OnNewDataAdded(int nNewValuesAdded)
        {
            // Min and max are extended before subscribers run, so handlers reading MaxValue or
            // MinValue already see the new values.
            UpdateMinMaxValues(nNewValuesAdded);
            // The event carries the old start index. With 5 values already reported and 3 new
            // ones, subscribers get (5, 3), and the next index becomes 8.
            RaiseOnNewDataAdded(new ArrayDataAddedEventArgs(_nextUpdateIndex, nNewValuesAdded));
            _nextUpdateIndex += nNewValuesAdded;
        }
               
        protected void RaiseOnNewDataAdded(ArrayDataAddedEventArgs e)
        {
            // Both this method and InvokeNewDataAdded test for subscribers, so derived types may
            // call either one.
            if(_newDataAdded != null)
                InvokeNewDataAdded(e);
        }

        /// <summary>
        /// Covers only the range from _nextUpdateIndex to _nextUpdateIndex plus nNewValuesAdded.
        /// When the list is shorter than that range, the cached min and max are left untouched.
        /// Example: cached max 4, new values 2 and 7 at indices 3 and 4 give max 7.
        /// </summary>
        protected void UpdateMinMaxValues(int nNewValuesAdded)
        {
            //if only the flag rejected has changed, or something similar, do not update Max and Min calculations
            if (Count < _nextUpdateIndex + nNewValuesAdded)
                return;

            //This is the first update, set the max and min to the max and min of the update
            if (_nextUpdateIndex == 0)
            {
                // At index 0 the cache is replaced rather than merged, so values from before a
                // ResetUpdateIndex no longer count.
                _maxValue = GetMaxValue(0, nNewValuesAdded);
                _minValue = GetMinValue(0, nNewValuesAdded);
            }
            else
            {
                double maxValueNew = GetMaxValue(_nextUpdateIndex, nNewValuesAdded);
                _maxValue = maxValueNew > _maxValue ? maxValueNew : _maxValue;
                double minValueNew = GetMinValue(_nextUpdateIndex, nNewValuesAdded); ;
                _minValue = minValueNew < _minValue ? minValueNew : _minValue;
            }
        }
        
        protected void InvokeNewDataAdded(ArrayDataAddedEventArgs e)
        {
            if(_newDataAdded != null)
                _newDataAdded(this, e);
        }

        /// <summary>
        /// Gets the unit for this data array.
        /// </summary>
        public Unit Unit
        {
            get { return _unit; }
        }

        private protected void SetUnit(CalnoRen.Units.Unit unit) 
        { 
            _unit = unit; 
        }

        public DataArray GetIndexArray()
        {
            // Builds a new finished array whose values are the positions 0 to Count-1. A
            // three-value array yields 0, 1, 2 with the Index unit.
            DataArray arr = new DataArray("Index", new Units.Index(), (int)DataArrayType.Index);
            for (int i = 0; i < Count; i++)
            {
                arr.Add(new GenericValue((double)i));
            }
            // Finishing it sets its min to 0 and its max to Count-1, or both to 0 when the source
            // is empty.
            arr.Finish();
            return arr;
        }

        /// <summary>
        /// Gets the name of the type of data value objects stored inside the array e.g. CurrentReading
        /// </summary>
        public string DataValueTypeStr 
        { 
            get { return _dataValueTypeStr; }
        }
        private protected void SetDataValueTypeStr(string s) 
        { 
            _dataValueTypeStr = s; 
        }


        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// SetArrayType and SetIndex both overwrite the same _type field.
        /// </summary>
        internal void SetArrayType(int type)
        {
            _type = type;
        }

        /// <summary>
        /// Gets the array type
        /// </summary>
        public int ArrayType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets the number of items
        /// </summary>
        public int Count
        {
            // Reads straight from the current backing list, so it reflects values added by any
            // path, including ones not yet reported as new data.
            get { return Values.Count; }
        }

        public virtual IDataValue this[int index]
        {
            get { return Values[index]; }
            set { Values[index] = value; }
        }

        /// <summary>
        /// Copies the elements of the DataArray to another DataArray object.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="array"></param>  
        /// <param name="arrayIndex"></param> 
        /// <param name="count"></param>
        public void CopyTo(int index, DataArray array, int arrayIndex, int count)
        {
            // Copies count references starting at index into a temporary array, then appends them
            // to the end of the target's list. The target's virtual Add is bypassed and no event
            // is raised.
            IDataValue[] copyArray = new IDataValue[count];
            Values.CopyTo(index, copyArray, 0, count);
            array.Values.AddRange(copyArray);
        }

        /// <summary>
        /// Returns a fresh unit instance on each call, so callers may change it without affecting
        /// other arrays.
        /// </summary>
        public static Unit GetDefaultUnit(DataArrayType type)
        {
            switch (type)
            {
                case DataArrayType.Time: return new CalnoRen.Units.Time();
                case DataArrayType.Potential: return new CalnoRen.Units.Volt();
                case DataArrayType.Current: return new CalnoRen.Units.MicroAmpere();
                // AuxInput falls through to ExtraValue, so both get volts.
                case DataArrayType.AuxInput:
                case DataArrayType.ExtraValue: return new CalnoRen.Units.Volt();
                case DataArrayType.InverseDerative_dtdE: return new FixedUnit("1/" + Unit.EnergyVolt, "1/V", "1/V");
                case DataArrayType.Charge: return new CalnoRen.Units.MicroCoulomb();
                // None throws a plain Exception, while any type not listed reaches the
                // ArgumentOutOfRangeException below.
                case DataArrayType.None: throw new Exception("Cannot set default unit for type None.");
            }

            throw new ArgumentOutOfRangeException("type");
        }

        /// <summary>
        /// Lists the same seven types for which GetDefaultUnit returns a unit, so checking this
        /// first avoids both of its exceptions.
        /// </summary>
        public static bool SupportedDefaultUnit(DataArrayType type)
        {
            switch (type)
            {
                case DataArrayType.Time:
                case DataArrayType.Potential:
                case DataArrayType.Current:
                case DataArrayType.AuxInput:
                case DataArrayType.ExtraValue:
                case DataArrayType.InverseDerative_dtdE:
                case DataArrayType.Charge:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the reference and does not copy, so later changes through either side are
        /// visible to both. Cached min and max are not touched.
        /// </summary>
        internal virtual void SetValues(List<IDataValue> list) { this.Values = list; }

        protected virtual void ValuesFromBag(JsonBag[] bags, Version coreVersion)
        {
            // Each entry becomes a GenericValue whatever DataValueTypeStr says. Derived arrays
            // override this to build their own value classes.
            foreach (var bag in bags)
                Values.Add(new GenericValue(bag, coreVersion));
        }

        /// <summary>
        /// These three match the JsonValueParser.ParseValue signature. ReadPropertyAsync recognises
        /// the generic one by its method name.
        /// </summary>
        internal static Task<IDataValue> ReadGenericValueAsync(JsonReader reader) => GenericValue.GenericValueFromJson(reader);
        internal static Task<IDataValue> ReadVoltageValueAsync(JsonReader reader) => VoltageReading.ParseAsync(reader);
        internal static Task<IDataValue> ReadCurrentValueAsync(JsonReader reader) => CurrentReading.FromJsonReaderAsync(reader);

        internal static DataArray EnsureUnit(DataArray arr)
        {
            // Only a missing unit is filled in. Current is tested before potential, so "log
            // current" and any description containing both words get microamperes. Returns the
            // same instance it was given.
            if (arr.Unit == null)
            {
                //we have no knowledge what data this is... assume generic type
                if (string.IsNullOrEmpty(arr.Description))
                    arr.SetUnit(new FixedUnit("Generic", string.Empty, string.Empty));
                else if (arr.Description.Contains(CURRENT_DESCRIPTION))
                    arr.SetUnit(new CalnoRen.Units.MicroAmpere());
                else if (arr.Description.Contains(POTENTIAL_DESCRIPTION))
                    arr.SetUnit(new CalnoRen.Units.Volt());
                else
                    arr.SetUnit(new FixedUnit("Generic", string.Empty, string.Empty));
            }
            return arr;
        }

        /// <summary>
        /// Handles one JSON property at a time and stores its value in the shared DataArrayInfo.
        /// FromJsonBagAsync builds the array only after every property has been read, so the order
        /// of most fields does not matter.
        /// </summary>
        private protected static async Task ReadPropertyAsync(JsonReader reader, DataArrayInfo info, DataArrayField field, CancellationToken cancellationToken)
        {
            switch (field)
            {
                case DataArrayField.Type:
                    string dataType = await reader.ReadAsStringAsync().ConfigureAwait(false);
                    // Only the last dotted segment is kept, so a written
                    // "CalnoRen.Data.DataArrayTime" is matched as "DataArrayTime" below.
                    info.SetDataType(dataType?.Split('.').Last());
                    break;
                case DataArrayField.Index:
                    // A null or absent number becomes -1, which the DataArrayInfo constructor then
                    // takes as the array type.
                    int? index = await reader.ReadAsInt32Async().ConfigureAwait(false);
                    info.SetFirstIndex(index.GetValueOrDefault(-1));
                    break;
                case DataArrayField.Description:
                    info.SetLabel(await reader.ReadAsStringAsync().ConfigureAwait(false));
                    break;
                case DataArrayField.Unit:
                    info.SetUnit(await CalnoRen.Units.Unit.FromJsonBagAsync(reader).ConfigureAwait(false));
                    break;
                case DataArrayField.DataValues:
                    // The parser is fetched once, before the list is read, so the choice made
                    // under DataValueType applies only if that property came earlier. The writers
                    // in this class emit DataValueType before DataValues.
                    JsonValueParser parser = info.GetParser();
                    info.SetValues(new List<IDataValue>());
                    await JsonReaderExtensions.ReadListAsync<IDataValue>(reader, info.GetValues(), async () =>
                    {
                        // Cancellation is checked before each value, so a long values list can be
                        // stopped partway through.
                        cancellationToken.ThrowIfCancellationRequested();
                        return await parser.ParseValue(reader).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                    break;
                case DataArrayField.DataValueType:
                    info.SetFormat(await reader.ReadAsStringAsync().ConfigureAwait(false));
                    JsonValueParser valueParser = info.GetParser();
                    // The parser is switched only while it is still the generic reader, and only
                    // for the two full type names VoltageReading and CurrentReading. Any other
                    // name keeps generic parsing.
                    if (valueParser.ParseValue.Method.Name == nameof(ReadGenericValueAsync) && info.GetFormat() != typeof(GenericValue).ToString())
                    {
                        if (info.GetFormat() == typeof(VoltageReading).ToString())
                            valueParser.ParseValue = ReadVoltageValueAsync;
                        else if (info.GetFormat() == typeof(CurrentReading).ToString())
                            valueParser.ParseValue = ReadCurrentValueAsync;
                    }
                    break;
                case DataArrayField.ArrayType:
                    // The ArrayType property is stored through SetCount, and a null becomes -1.
                    int? arrayType = await reader.ReadAsInt32Async().ConfigureAwait(false);
                    info.SetCount(arrayType.GetValueOrDefault(-1));
                    break;
                case DataArrayField.OCPValue:
                    info.SetScale(await JsonReaderExtensions.ReadSingleAsync(reader).ConfigureAwait(false));
                    break;
                case DataArrayField.Hidden:
                    // A null Hidden value reads as false.
                    bool? hidden = await reader.ReadAsBooleanAsync().ConfigureAwait(false);
                    info.SetIsSigned(hidden.GetValueOrDefault());
                    break;
                case DataArrayField.IntervalTime:
                    info.SetOffset(await JsonReaderExtensions.ReadSingleAsync(reader).ConfigureAwait(false));
                    break;
                default:
                    // Reaching here means the enum reader passed a field that this switch has no
                    // case for.
                    throw new ArgumentOutOfRangeException(nameof(field), field, null);
            }
        }

        public virtual async Task ToJsonWriterAsync(JsonWriter jw, CancellationToken cancellationToken)
        {
            // Writes the header properties, then the unit, then the values, in the order that
            // ReadPropertyAsync needs for choosing a value parser.
            cancellationToken.ThrowIfCancellationRequested();
            await ToJsonWriterInternal(jw, cancellationToken).ConfigureAwait(false);
            // Unit is dereferenced here without a check, so an array written this way needs a
            // unit.
            JsonBag unitBag = await Unit.ToJsonBagAsync(cancellationToken);
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.Unit.ToString(), unitBag, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.DataValues.ToString(), async (jw_b, cancellationToken_b) => {
                int count = Values.Count;
                for (int i = 0; i < count; i++)
                {
                    // Cancellation is checked once per value. Each value writes itself as a raw
                    // JSON element inside the DataValues array.
                    cancellationToken.ThrowIfCancellationRequested();
                    IDataValue v = Values[i];
                    await JsonWriteHelpers.WriteRawValueAsync(jw_b, string.Empty, (jw_c, cancellationToken_c) => v.ToJsonWriter(jw_c, cancellationToken_c), cancellationToken_b).ConfigureAwait(false);
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same fields as ToJsonWriterAsync, but built as an in-memory bag. Derived types add their
        /// own keys by overriding ToJsonBagInternal.
        /// </summary>
        public virtual JsonBag ToJsonBag()
        {
            JsonBag bag = ToJsonBagInternal();
            bag[DataArrayField.Unit.ToString()] = Unit.ToJsonBag();
            bag[DataArrayField.DataValues.ToString()] = Values.Select(v => v.ToJsonBag()).ToArray();
            return bag;
        }

        protected virtual JsonBag ToJsonBagInternal()
        {
            JsonBag bag = new JsonBag();
            bag[DataArrayField.Type.ToString()] = GetType().ToString();
            bag[DataArrayField.ArrayType.ToString()] = ArrayType;
            bag[DataArrayField.Description.ToString()] = Description;
            // Prefers the runtime type of the first value, so a generic array filled with
            // CurrentReading objects is saved as CurrentReading. An empty array or a null first
            // value falls back to DataValueTypeStr.
            bag[DataArrayField.DataValueType.ToString()] = Values.Count > 0 && Values[0] != null ? Values[0].GetType().ToString() : DataValueTypeStr;
            // A NaN OCP value and a false Hidden flag are left out; readers that find neither key
            // keep the defaults NaN and false, so the round trip holds.
            if (!float.IsNaN(OCPValue))
                bag[DataArrayField.OCPValue.ToString()] = OCPValue;
            if (Hidden)
                bag[DataArrayField.Hidden.ToString()] = Hidden;
            return bag;
        }

        protected virtual async Task ToJsonWriterInternal(JsonWriter jw, CancellationToken cancellationToken)
        {
            // The Type property holds the full runtime type name. FromJsonBagAsync keeps only its
            // last dotted segment, while FromJsonBag resolves it with Type.GetType.
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.Type.ToString(), GetType().ToString(), cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.ArrayType.ToString(), ArrayType, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.Description.ToString(), Description, cancellationToken).ConfigureAwait(false);
            await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.DataValueType.ToString(), Values.Count > 0 && Values[0] != null ? Values[0].GetType().ToString() : DataValueTypeStr, cancellationToken).ConfigureAwait(false);
            if (!float.IsNaN(OCPValue))
                await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.OCPValue.ToString(), OCPValue, cancellationToken).ConfigureAwait(false);
            if (Hidden)
                await JsonWriteHelpers.WritePropertyNameAsync(jw, DataArrayField.Hidden.ToString(), Hidden, cancellationToken).ConfigureAwait(false);
        }

        public static DataArray FromJsonBag(JsonBag bag, Version coreVersion)
        {
            string type = bag.GetValue<string>(DataArrayField.Type.ToString());
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and the core library.
            Type arrayType = Type.GetType(type);
            if (arrayType != null && !typeof(DataArray).IsAssignableFrom(arrayType))
                throw new InvalidCastException("Type '" + type + "' is not a data array type.");
            // Activator.CreateInstance needs a public constructor taking (JsonBag, Version) on the
            // resolved type, as this class has.
            DataArray arr = (DataArray)Activator.CreateInstance(arrayType, bag, coreVersion);
            return arr;
        }

        public static async Task<DataArray> FromJsonBagAsync(JsonReader jr, Version coreVersion, CancellationToken cancellationToken)
        {
            // The info object collects raw field values first. The concrete array is built only
            // after the whole object has been read.
            DataArrayInfo info = new DataArrayInfo();
            // The final false argument is passed straight to ReadEnumPropertiesAsync, and its
            // meaning is defined there.
            await JsonReaderExtensions.ReadEnumPropertiesAsync<DataArrayField>(jr, field => ReadPropertyAsync(jr, info, field, cancellationToken), false).ConfigureAwait(false);

            DataArray arr;
            // Matches the short type name taken from the Type property. A missing or unknown name
            // falls to a plain DataArray.
            switch (info.GetDataType())
            {
                case "DataArrayTime": arr = new DataArrayTime(info); break;
                case "DataArrayPotentials": arr = new DataArrayPotentials(info); break;
                case "DataArrayCurrents": arr = new DataArrayCurrents(info); break;
                case "DataArrayAdmittance": arr = new DataArrayAdmittance(info); break;
                case "DataArrayDerivative": arr = new DataArrayDerivative(info); break;
                case "DataArrayIntegrate": arr = new DataArrayIntegrate(info); break;
                case "DataArrayCharge": arr = new DataArrayCharge(info); break;
                case "DataArrayInverse": arr = new CalnoRen.Core.Data.DataArrayInverse(info); break;
                case "DataArrayLog": arr = new DataArrayLog(info); break;
                default: arr = new DataArray(info); break;
            }

            // Time arrays are the only kind exempt from the description-based unit fallback.
            if (!(arr is DataArrayTime))
                EnsureUnit(arr);
            // Finishing computes min and max and marks the array complete before it is returned.
            arr?.Finish();
            return arr;
        }

        internal static DataArrayType GetArrayType(JsonBag bag)
        {
            // A bag with an Index key yields None. Otherwise ArrayType is cast straight to the
            // enum.
            return bag.Keys.Contains(DataArrayField.Index.ToString()) ? DataArrayType.None : (DataArrayType)bag.GetValue<int>(DataArrayField.ArrayType.ToString());
        }

        public static DataArray FromJsonBag(JsonBag bag, Version coreVersion, DataArrayType type)
        {
            // Passing only the array type means the mapping depends on the enum alone. Types that
            // map to null, and those without a case below, become a plain DataArray.
            switch (DataArray.DataArrayTypeFromJsonBag(null, (int)type, null))
            {
                case "DataArrayTime": return new DataArrayTime(bag, coreVersion);
                case "DataArrayPotentials": return new DataArrayPotentials(bag, coreVersion);
                case "DataArrayCurrents": return new DataArrayCurrents(bag, coreVersion);
                case "DataArrayCharge": return new DataArrayCharge(bag, coreVersion);
                case "DataArrayAdmittance": return new DataArrayAdmittance(bag, coreVersion);
                case "DataArrayIntegrate": return new DataArrayIntegrate(bag, coreVersion);
                default: return new DataArray(bag, coreVersion);
            }
        }

        public static string DataArrayTypeFromJsonBag(string typeStr, int? arrayType, int? index)
        {
            // The checks run in priority order: a real type string wins; otherwise any non-null
            // index yields null; only after that is the array type mapped. Example: (null, Charge,
            // null) gives "DataArrayCharge", and ("Generic", Charge, 0) gives null.
            if (!string.IsNullOrEmpty(typeStr) && typeStr != "Generic") { return typeStr; }
            else if (index != null) { return null; }
            else if (arrayType != null)
            {
                // The integer is cast without a range check, so unknown numbers reach the default
                // case and return null.
                var type = (DataArrayType)arrayType;
                switch (type)
                {
                    case DataArrayType.Time: return "DataArrayTime";
                    case DataArrayType.Potential:
                    case DataArrayType.BipotPotential:
                    case DataArrayType.CEPotential:
                    case DataArrayType.PotentialExtraRE:
                    case DataArrayType.SE2vsXPotential: return "DataArrayPotentials";
                    case DataArrayType.Current:
                    case DataArrayType.Iac:
                    case DataArrayType.BipotCurrent:
                    case DataArrayType.ReverseCurrent:
                    case DataArrayType.DCCurrent:
                    case DataArrayType.ForwardCurrent:
                    case DataArrayType.CurrentExtraWE:
                    case DataArrayType.miDC: return "DataArrayCurrents";
                    case DataArrayType.Charge: return "DataArrayCharge";
                    case DataArrayType.Y:
                    case DataArrayType.YRe:
                    case DataArrayType.YIm:
                    case DataArrayType.Admittance: return "DataArrayAdmittance";
                    case DataArrayType.Integral: return "DataArrayIntegrate";
                    // Func is the only array type that throws here instead of returning a name.
                    case DataArrayType.Func: throw new Exception("Unsupported data array type.");
                    case DataArrayType.None:
                    case DataArrayType.ExtraValue:
                    case DataArrayType.Frequency:
                    case DataArrayType.Phase:
                    case DataArrayType.ZRe:
                    case DataArrayType.ZIm:
                    case DataArrayType.Z:
                    case DataArrayType.Cs:
                    case DataArrayType.CsRe:
                    case DataArrayType.CsIm:
                    case DataArrayType.Index:
                    case DataArrayType.Concentration:
                    case DataArrayType.Signal:
                    case DataArrayType.AuxInput:
                    case DataArrayType.InverseDerative_dtdE:
                    case DataArrayType.mEdc:
                    case DataArrayType.Eac:
                    case DataArrayType.MeasuredStepStartIndex:
                    case DataArrayType.Generic:
                    default: return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Neither AddRange overload raises NewDataAdded or updates min and max. Callers follow up
        /// with OnNewDataAdded.
        /// </summary>
        public virtual void AddRange(IEnumerable<IDataValue> values)
        {
            Values.AddRange(values);
        }

        /// <summary>
        /// Each double is wrapped in a new GenericValue, whatever DataValueTypeStr names.
        /// </summary>
        public virtual void AddRange(double[] values)
        {
            foreach (var v in values)
                Values.Add(new GenericValue(v));
        }

        /// <summary>
        /// Goes through the virtual Clear and AddRange, so derived overrides of both take part.
        /// </summary>
        public virtual void ReplaceContents(IEnumerable<IDataValue> newDataArray)
        {
            Clear();
            AddRange(newDataArray);
        }

        /// <summary>
        /// Smooths a copy of the values and writes the result back into each reading's Value.
        /// Returns true when it completes, otherwise the exception propagates.
        /// </summary>
        public virtual bool Smooth(int smoothLevel, bool useSmoothLevel = true)
        {
            int i;
            // For the specially handled array type these values already include the current-range
            // factor.
            double[] y_values = GetValues();
            try
            {
                // SavitzkyGolay may replace the array through ref. The loop below reads
                // Values.Count entries from it, so it must still have at least that many.
                MathFunctions.SavitzkyGolay(smoothLevel, ref y_values, useSmoothLevel);

                for (i = 0; i < Values.Count; i++)
                {
                    Values[i].Value = y_values[i];
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Always yields a base DataArray whose value type string is GenericValue, because it uses
        /// the first constructor. With includingData false, the clone has no values but keeps
        /// description, unit, type, OCP value and hidden flag.
        /// </summary>
        public virtual DataArray Clone(bool includingData = true)
        {
            // The unit is cloned when present, so the two arrays never share a unit object. A null
            // unit stays null.
            DataArray d = new DataArray(this.Description, this.Unit?.Clone(), this.ArrayType);
            if (includingData)
            {
                int count = this.Values.Count;
                for (int i = 0; i < count; i++)
                {
                    // Each value is copied through Copy, and goes through the clone's virtual Add.
                    d.Add(this.Values[i].Copy());
                }
            }
            d.OCPValue = this.OCPValue;
            d.Hidden = Hidden;
            // Finishing computes the clone's min and max. No subscribers are carried over.
            d.Finish();
            return d;
        }

        public double[] GetValues()
        {
            // Returns a new array covering all values, with no offset and no sign flip.
            return GetValues(0.0, 0, Values.Count, false);
        }

        public double[] GetValues(bool inverse)
        {
            return GetValues(0.0, 0, Values.Count, inverse);
        }

        public double[] GetValues(double offset)
        {
            return GetValues(offset, 0, Values.Count, false);
        }

        public double[] GetValues(double offset, int startIndex)
        {
            // Takes every value from startIndex to the end.
            return GetValues(offset, startIndex, Values.Count - startIndex);
        }

        /// <summary>
        /// Computes sign times value minus offset for count values from startIndex. Example:
        /// inverse true, value 2.5, offset 0.5 gives -3.0. The offset is applied after the sign
        /// flip.
        /// </summary>
        public virtual double[] GetValues(double offset, int startIndex, int count, bool inverse = false)
        {
            int iFrom, i;
            double[] outvalues;
            int iInverse = inverse ? -1 : 1;
            outvalues = new double[count];
            //arrays of type 9 hold current readings that are scaled by their current range
            if (_type != 9)
            {
                for (iFrom = 0, i = 0; i < count; i++, iFrom++)
                {
                    outvalues[i] = (iInverse * Values[iFrom + startIndex].Value) - offset;
                }
            }
            else
            {
                for (i = 0, iFrom = 0; i < count; i++, iFrom++)
                {
                    // In this branch each element must be a CurrentReading; any other value type
                    // fails at this cast.
                    CurrentReading cr = (CurrentReading)Values[iFrom + startIndex];
                    outvalues[i] = (iInverse * cr.Value * cr.CurrentRange.Factor) - offset;
                }
            }
            return outvalues;
        }


        /// <summary>
        /// NaN means not yet computed. Finish and UpdateMinMaxValues fill it, and MaxValue computes
        /// it lazily.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _maxValue = double.NaN;

        /// <summary>
        /// Gets the maximum value of all data items in the dataarray
        /// </summary>
        public double MaxValue
        {
            get
            {
                // An empty array returns 0.0 without caching it, so later values are still picked
                // up. A range with only non-finite values stays NaN or infinite.
                if (double.IsNaN(_maxValue))
                {
                    if (Count > 0)
                        _maxValue = GetMaxValue(0, Count);
                    else
                        return 0.0;
                }
                return _maxValue;
            }
        }

        /// <summary>
        /// Calculates the maximum value of the given amount of readings. 
        /// Infinity and NaN are excluded.
        /// </summary>
        /// <param name="startIndex">Initial index</param>
        /// <param name="count">Number of readings</param>
        private double GetMaxValue(int startIndex, int count)
        {
            int i;
            double max;
            // Starts from the first value in the range, replaces it with any larger finite value,
            // and replaces a non-finite current maximum with whatever comes next. Example: [NaN,
            // 3, Inf, 5] gives NaN, then 3, skips Inf, and ends at 5.
            if (startIndex == 0 && count == 0)
                return 0.0;

            max = this[startIndex].Value;
            if (count > 0)
            {
                for (i = startIndex; i < startIndex + count; i++)
                {
                    if ((max < this[i].Value && !Double.IsInfinity(this[i].Value) && !Double.IsNaN(this[i].Value)) ||
                            Double.IsNaN(max) || Double.IsInfinity(max))
                    {
                        max = this[i].Value;
                    }
                }
            }

            return max;
        }

        /// <summary>
        /// Same lazy NaN convention as _maxValue, filled by the same callers.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _minValue = double.NaN;

        /// <summary>
        /// Gets the minimum value of all data items in the dataarray
        /// </summary>
        public double MinValue
        {
            get
            {
                // Mirrors MaxValue: an empty array gives 0.0 and nothing is cached.
                if (double.IsNaN(_minValue))
                {
                    if (Count > 0)
                        _minValue = GetMinValue(0, Count);
                    else
                        return 0.0;
                }

                return _minValue;
            }
        }

        /// <summary>
        /// Calculates the minimum of the selected part of the list.
        /// </summary>
        /// <param name="startIndex">The starting point</param>
        /// <param name="count">Amount of readings</param>
        /// <returns>The minimum according to the requested conditions</returns>
        private double GetMinValue(int startIndex, int count)
        {
            int i;
            double min;

            // Mirrors GetMaxValue with the comparison reversed. Example: [Inf, 4, NaN, 1] moves
            // off Inf to 4, skips NaN, and ends at 1.
            if (startIndex == 0 && count == 0)
                return 0.0;

            min = this[startIndex].Value;
            if (count > 0)
            {
                for (i = startIndex; i < startIndex + count; i++)
                {
                    if ((min > this[i].Value && !Double.IsInfinity(this[i].Value) && !Double.IsNaN(this[i].Value)) ||
                            Double.IsNaN(min) || Double.IsInfinity(min))
                    {
                        min = this[i].Value;
                    }
                }
            }
            return min;
        }

        /// <summary>
        /// Gets the direction between value at index and the previous value
        /// (It returns -1 if the direction is negative, +1 if it is positive)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual EnumDirection GetDirection(int index)
        {
            // Index 0 has no previous value, and any index at or past Count has no current value,
            // so both throw.
            if (index == 0 || index >= Values.Count)
                throw new Exception("Bad index!");

            // Only a strictly positive difference counts as upward. Equal neighbours, such as 2.0
            // and 2.0, report the negative direction.
            return (EnumDirection)((Values.Count > 1) ? ((Values[index].Value - Values[index - 1].Value > 0) ? 1 : -1) : 1);
        }

        #region IEnumerable Members

        /// <summary>
        /// Both enumerators, this one and the explicit generic one, walk the backing list directly,
        /// so changing the array during enumeration fails as it would for a List.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        #endregion

        #region IList<IDataValue> Members

        /// <summary>
        /// Appends without raising NewDataAdded or updating min and max. Derived arrays may
        /// override this to convert values as they arrive.
        /// </summary>
        public virtual void Add(IDataValue item)
        {
            Values.Add(item);
        }

        public virtual void Clear()
        {
            Values.Clear();
        }

        public virtual bool Contains(IDataValue item)
        {
            return Values.Contains(item);
        }

        public virtual void CopyTo(IDataValue[] array, int arrayIndex)
        {
            Values.CopyTo(array, arrayIndex);
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public virtual bool Remove(IDataValue item)
        {
            return Values.Remove(item);
        }
        #endregion

        #region IEnumerable<IDataValue> Members

        IEnumerator<IDataValue> IEnumerable<IDataValue>.GetEnumerator()
        {
            return Values.GetEnumerator();
        }
        #endregion

        #region IList<T> Members

        public virtual int IndexOf(IDataValue item)
        {
            return Values.IndexOf(item);
        }

        public virtual void Insert(int index, IDataValue item)
        {
            Values.Insert(index, item);
        }

        public virtual void RemoveAt(int index)
        {
            Values.RemoveAt(index);
        }
        #endregion

        /// <summary>
        /// Overwrites the array type, the same field that ArrayType returns.
        /// </summary>
        public virtual void SetIndex(int index)
        {
            _type = index;
        }

        /// <summary>
        /// Releases only the new-data subscribers. Finished handlers stay attached until Finish
        /// runs.
        /// </summary>
        public virtual void Dispose()
        {
            _newDataAdded = null;
        }

        /// <summary>
        /// Wraps the delegate that turns the next JSON element into an IDataValue.
        /// ReadPropertyAsync may swap that delegate on the info's parser once the value type is
        /// known.
        /// </summary>
        public class JsonValueParser
        {
            public Func<JsonReader, Task<IDataValue>> ParseValue = null;

            public JsonValueParser()
            {
            }

            public static JsonValueParser Factory(Func<JsonReader, Task<IDataValue>> parseValueFunc = null)
            {
                JsonValueParser parser = new JsonValueParser();
                // Without an argument the generic reader is used. Because it comes from a method
                // group, its Method.Name matches the nameof check in ReadPropertyAsync.
                parser.ParseValue = parseValueFunc ?? new Func<JsonReader, Task<IDataValue>>(ReadGenericValueAsync);
                return parser;
            }
        }
    }
}
