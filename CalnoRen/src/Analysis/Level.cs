/*
 * Represents one level marked on a curve and saves or restores it as JSON. A level is three point
 * indices into its curve (left, level and right) plus a stored Y value. A manual level can also
 * carry a concentration and a unit, and any level can carry notes and a timestamp. A level is
 * built in one of three ways: directly in code, from a JsonBag, or by streaming it with
 * ReadFromJsonAsync. ToJsonBag writes it back out, and the X and Y accessors turn the indices into
 * curve coordinates on each read.
 */
using Newtonsoft.Json;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
namespace CalnoRen.Analysis
{
    public class Level
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Curve curve;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? dateTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int leftIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int levelIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int rightIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float levelValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isManual = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float concentration = float.NaN;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string notes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string unit;

        /// <summary>
        /// Every public constructor chains here, so a level built in code gets its creation time in
        /// UTC. Both loading paths clear that time afterwards.
        /// </summary>
        private Level()
        {
            this.SetDateTime(new DateTime?(System.DateTime.UtcNow));
        }

        public Level(Curve curve, JsonBag bag) : this()
        {
            // Clears the constructor's timestamp so that a loaded level has a time only if the bag
            // stores one.
            this.SetDateTime(null);
            // The four core values are read with no presence check, and ToJsonBag writes them
            // under the same StringTable keys.
            this.leftIndex = bag.GetValue<int>(StringTable.Get(-932512835));
            this.levelIndex = bag.GetValue<int>(StringTable.Get(-932512843));
            this.rightIndex = bag.GetValue<int>(StringTable.Get(-932512851));
            this.levelValue = (float)bag.GetValue<float>(StringTable.Get(-932512859));
            // Optional fields are read only when present. When a field is absent, the default
            // stays: false for isManual, NaN for concentration, and null for unit, notes and time.
            if (bag.ContainsKey(LevelField.IsManual.ToString()))
            {
                this.isManual = bag.GetValue<bool>(LevelField.IsManual.ToString());
            }
            if (bag.ContainsKey(LevelField.Concentration.ToString()))
            {
                this.concentration = bag.GetValue<float>(LevelField.Concentration.ToString());
            }
            if (bag.ContainsKey(LevelField.Unit.ToString()))
            {
                this.unit = bag.GetValue<string>(LevelField.Unit.ToString());
            }
            if (bag.ContainsKey(LevelField.Notes.ToString()))
            {
                this.Notes = bag.GetValue<string>(LevelField.Notes.ToString());
            }
            if (bag.ContainsKey(LevelField.DateTime.ToString()))
            {
                this.SetDateTime(new DateTime?(bag.GetValue<DateTime>(LevelField.DateTime.ToString())));
            }
            this.SetCurve(curve);
        }

        /// <summary>
        /// Builds an automatic level whose value is given by the caller, not read from the curve.
        /// </summary>
        public Level(Curve curve, int l, int p, int r, float val) : this()
        {
            this.leftIndex = l;
            this.levelIndex = p;
            this.rightIndex = r;
            this.SetCurve(curve);
            this.levelValue = val;
            this.isManual = false;
        }

        /// <summary>
        /// Builds a manual level at a single point. For example, with p = 5, all three indices
        /// become 5 and levelValue is the curve's Y at index 5.
        /// </summary>
        public Level(Curve curve, int p, float concentration, string unit, string notes) : this()
        {
            // The curve must be set before the next steps, because Curve.GetYValue reads through
            // this field.
            this.SetCurve(curve);
            this.leftIndex = this.rightIndex = this.levelIndex = p;
            this.levelValue = (float)Curve.GetYValue(p);
            this.concentration = concentration;
            this.unit = unit;
            this.Notes = notes;
            this.isManual = true;
        }

        internal static async Task<Level> ReadFromJsonAsync(JsonReader reader, Curve curve)
        {
            // Uses the private constructor and then clears its timestamp, matching the bag
            // constructor.
            Level level = new Level();
            level.SetCurve(curve);
            level.SetDateTime(null);
            // Each property name is mapped to a LevelField, so these JSON names are the enum
            // member names. Renaming a member changes the format.
            await JsonReaderExtensions.ReadEnumPropertiesAsync<LevelField>(reader, async field =>
            {
                switch (field)
                {
                    case LevelField.l:
                        // A null number yields 0 through GetValueOrDefault, so a missing index
                        // becomes 0, not an error.
                        level.leftIndex = (await reader.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case LevelField.p:
                        level.levelIndex = (await reader.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case LevelField.r:
                        level.rightIndex = (await reader.ReadAsInt32Async().ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case LevelField.val:
                        level.levelValue = await JsonReaderExtensions.ReadSingleAsync(reader).ConfigureAwait(false);
                        break;
                    case LevelField.IsManual:
                        level.isManual = (await reader.ReadAsBooleanAsync().ConfigureAwait(false)).GetValueOrDefault();
                        break;
                    case LevelField.Concentration:
                        level.concentration = await JsonReaderExtensions.ReadSingleAsync(reader).ConfigureAwait(false);
                        break;
                    case LevelField.Unit:
                        level.unit = await reader.ReadAsStringAsync().ConfigureAwait(false);
                        break;
                    case LevelField.Notes:
                        level.Notes = await reader.ReadAsStringAsync().ConfigureAwait(false);
                        break;
                    case LevelField.DateTime:
                        level.SetDateTime(await reader.ReadAsDateTimeAsync().ConfigureAwait(false));
                        break;
                }
            }, false).ConfigureAwait(false);
            return level;
        }

        /// <summary>
        /// Builds a fresh bag on each access and writes only the fields that hold information.
        /// </summary>
        public JsonBag ToJsonBag
        {
            get
            {
                JsonBag jsonBag = new JsonBag();
                jsonBag[StringTable.Get(-932512835)] = this.leftIndex;
                jsonBag[StringTable.Get(-932512843)] = this.levelIndex;
                jsonBag[StringTable.Get(-932512851)] = this.rightIndex;
                jsonBag[StringTable.Get(-932512859)] = this.levelValue;
                // Concentration and unit are written only for manual levels, so they are dropped
                // for an automatic level even if they were set. NaN concentration and null or
                // empty unit are also skipped.
                if (this.isManual)
                {
                    jsonBag[LevelField.IsManual.ToString()] = this.isManual;
                    if (!float.IsNaN(this.concentration))
                    {
                        jsonBag[LevelField.Concentration.ToString()] = this.concentration;
                    }
                    if (!string.IsNullOrEmpty(this.unit))
                    {
                        jsonBag[LevelField.Unit.ToString()] = this.unit;
                    }
                }
                // Notes and time are written for both manual and automatic levels.
                if (!string.IsNullOrEmpty(this.Notes))
                {
                    jsonBag[LevelField.Notes.ToString()] = this.Notes;
                }
                if (this.DateTime != null)
                {
                    jsonBag[LevelField.DateTime.ToString()] = this.DateTime;
                }
                return jsonBag;
            }
        }

        public Curve Curve
        {
            get
            {
                return this.curve;
            }
        }

        /// <summary>
        /// Has internal access so the level can be attached to its curve after it is created, as
        /// ReadFromJsonAsync does.
        /// </summary>
        internal void SetCurve(Curve curve)
        {
            this.curve = curve;
        }

        public string Label
        {
            get
            {
                // The Y entry at levelIndex supplies the formatting, with its Value replaced by
                // the stored levelValue. The label therefore shows the level's value in the
                // curve's Y format.
                IDataValue dataValue = this.Curve.YAxisDataArray[this.levelIndex].Copy();
                dataValue.Value = (double)this.levelValue;
                return dataValue.GetFormattedValue();
            }
        }

        /// <summary>
        /// The coordinates are looked up in the curve by index on each read, so they follow the
        /// curve's current data.
        /// </summary>
        public float LeftX
        {
            get
            {
                return (float)this.Curve.GetXValue(this.leftIndex);
            }
        }

        public float RightX
        {
            get
            {
                return (float)this.Curve.GetXValue(this.rightIndex);
            }
        }

        public float LeftY
        {
            get
            {
                return (float)this.Curve.GetYValue(this.leftIndex);
            }
        }

        public float RightY
        {
            get
            {
                return (float)this.Curve.GetYValue(this.rightIndex);
            }
        }

        public float LevelX
        {
            get
            {
                return (float)this.Curve.GetXValue(this.levelIndex);
            }
        }

        /// <summary>
        /// Returns the stored value rather than the curve's Y at levelIndex. A manual level takes
        /// this value from the curve at construction, while an automatic one keeps what the caller
        /// passed.
        /// </summary>
        public float LevelY
        {
            get
            {
                return this.levelValue;
            }
        }

        public DateTime? DateTime
        {
            get
            {
                return this.dateTime;
            }
        }

        /// <summary>
        /// Has private access, so the time changes only during construction and loading.
        /// </summary>
        private void SetDateTime(DateTime? value)
        {
            this.dateTime = value;
        }

        public bool IsManual
        {
            get
            {
                return this.isManual;
            }
        }

        public float Concentration
        {
            get
            {
                return this.concentration;
            }
        }

        public string Notes
        {
            get
            {
                return this.notes;
            }
            set
            {
                this.notes = value;
            }
        }

        public string Unit
        {
            get
            {
                return this.unit;
            }
        }

        /// <summary>
        /// The member names serve both as the optional keys in JsonBag and as the property names in
        /// the streamed JSON read by ReadFromJsonAsync.
        /// </summary>
        private enum LevelField
        {
            l,
            p,
            r,
            val,
            IsManual,
            Concentration,
            Unit,
            Notes,
            DateTime
        }
    }
}
