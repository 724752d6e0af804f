using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Levels represents a list of levels
    /// </summary>
    public class Levels : List<EILevel>
    {
        private EventHandler _LevelChanged;
        private IPotentiometric _Potentiometric;

        /// <summary>
        /// A level has been changed
        /// </summary>
        public event EventHandler LevelChanged
        {
            // Lock-free subscribe: the combined delegate is stored only if the field still holds
            // the handler it was built from, otherwise the loop retries with the newer value.
            add
            {
                EventHandler _LevelChanged;
                EventHandler Handler = this._LevelChanged;
                do
                {
                    _LevelChanged = Handler;
                    EventHandler Temp = (EventHandler)Delegate.Combine(_LevelChanged, value);
                    Handler = System.Threading.Interlocked.CompareExchange(ref this._LevelChanged, Temp, _LevelChanged);
                }
                while (Handler != _LevelChanged);
            }
            // Same compare-exchange retry as add, so a concurrent subscribe or unsubscribe is not
            // lost.
            remove
            {
                EventHandler _LevelChanged;
                EventHandler Handler = this._LevelChanged;
                do
                {
                    _LevelChanged = Handler;
                    EventHandler Temp = (EventHandler)Delegate.Remove(_LevelChanged, value);
                    Handler = System.Threading.Interlocked.CompareExchange(ref this._LevelChanged, Temp, _LevelChanged);
                }
                while (Handler != _LevelChanged);
            }
        }

        /// <summary>
        /// Pot may be null; it is handed unchanged to every level created by NewLevel.
        /// </summary>
        internal Levels(int Capacity, IPotentiometric Pot = null)
            : base(Capacity)
        {
            _Potentiometric = Pot;
        }

        /// <summary>
        /// Sets the value declared by "Name" for all levels in the Levels object
        /// </summary>
        /// <param name="Name">The name of the property</param>
        /// <param name="Values">The value of the property for all levels</param>
        internal void SetLevelProperty(string Name, object[] Values)
        {
            // if too few stairs are present, add new levels and set the value
            // else if too many stairs are presetn, remove those levels
            int i;
            // The length of Values sets the final Count, and missing levels are created through
            // NewLevel so they are wired to LevelChanged.
            for (i = 0; i < Values.Length; i++)
            {
                if (i >= Count)
                    Add(NewLevel());
                var Prop = this[i].GetType().GetRuntimeProperty(Name);
                // An unknown Name leaves Prop null, so this line throws. Types other than int,
                // Single and bool are skipped without error.
                if (Prop.PropertyType == typeof(int))
                    Prop.SetValue(this[i], Convert.ToInt32(Values[i], ValueTextHelper.InvariantNumberFormat));
                else if (Prop.PropertyType == typeof(Single))
                {
                    // Single values are written to the first non-public Single field whose name
                    // contains Name, ignoring case, bypassing the property setter. First throws if
                    // no field matches.
                    var field = typeof(EILevel).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(P => P.Name.ToLower().Contains(Name.ToLower()) && P.FieldType == typeof(Single));
                    field.SetValue(this[i], Convert.ToSingle(Values[i], ValueTextHelper.InvariantNumberFormat));
                }
                else if (Prop.PropertyType == typeof(bool))
                    Prop.SetValue(this[i], Convert.ToBoolean(Values[i], ValueTextHelper.InvariantNumberFormat));
            }
            // Surplus levels are trimmed, so an empty Values array empties the list.
            if (Values.Length < Count)
                RemoveRange(Values.Length, Count - Values.Length);
        }

        /// <summary>
        /// Gets the new level
        /// </summary>
        /// <returns></returns>
        protected virtual EILevel NewLevel()
        {
            var L = new EILevel(_Potentiometric);
            // Every level created here forwards its PropertyChanged to LevelChanged.
            L.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(level_LevelChanged);
            return L;
        }

        /// <summary>
        /// Gets the value(s) for the passed Level attribute
        /// </summary>
        /// <param name="LevelKey">The Level attribute</param>
        /// <returns></returns>
        internal Single[] GetLevelFloatValues(string LevelKey)
        {
            var vals = new List<Single>(Capacity);
            foreach (var Lev in this)
            {
                // Uses the same name-contains field match as SetLevelProperty, so reads and writes
                // hit the same field.
                var field = typeof(EILevel).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(P => P.Name.ToLower().Contains(LevelKey.ToLower()) && P.FieldType == typeof(Single));
                vals.Add((Single)field.GetValue(Lev));
            }
            return vals.ToArray();
        }

        internal int[] GetLevelIntValues(string Key)
        {
            var vals = new List<int>(Capacity);
            foreach (var Lev in this)
            {
                var PI = Lev.GetType().GetRuntimeProperty(Key);
                // The unboxing cast needs the property to be exactly int.
                vals.Add((int)PI.GetValue(Lev));
            }
            return vals.ToArray();
        }

        internal bool[] GetLevelBoolValues(string Key)
        {
            var vals = new List<bool>(Capacity);
            foreach (var Lev in this)
            {
                var PI = Lev.GetType().GetRuntimeProperty(Key);
                vals.Add((bool)PI.GetValue(Lev));
            }
            return vals.ToArray();
        }

        /// <summary>
        /// Changes the number of levels
        /// </summary>
        /// <param name="NrLevels">Number of levels</param>
        internal void SetLevelCount(int NrLevels)
        {
            // Levels are added or removed one at a time, and each removed level is unsubscribed
            // before it goes.
            if (NrLevels > Count)
                while (NrLevels != Count)
                    Add(NewLevel());
            else if (NrLevels < Count)
                while (NrLevels != Count)
                {
                    this.Last().PropertyChanged -= level_LevelChanged;
                    Remove(this.Last());
                }
        }

        /// <summary>
        /// Raises LevelChanged when a level has been changed
        /// </summary>
        protected void level_LevelChanged(object sender, EventArgs e) => _LevelChanged?.Invoke(sender, e);
    }
}
