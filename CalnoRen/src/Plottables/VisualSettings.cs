/*
 * Holds how a plotted curve looks (colour, line width, symbol shape, size and fill, and whether
 * the line is hidden) and tells subscribers when any of it changes. ToJsonBag saves each setting
 * under its name, together with the concrete type name, and FromJsonBag uses that name to rebuild
 * the right subclass. VisualSettingsFromJson reads the same settings from a JsonReader instead,
 * with each property mapped to a SettingKey. Most setters clear UseDefaultSettings and raise
 * VisualSettingsChanged, while CopyAppearance writes the backing fields directly so that it raises
 * the event only once.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalnoRen.DataFiles;

namespace CalnoRen.Plottables
{
    public partial class VisualSettings : IDisposable
    {
        #region " Events "

        public event EventHandler VisualSettingsChanged;

        /// <summary>
        /// Raised by the Color setter just before VisualSettingsChanged, but not by CopyAppearance,
        /// even when it copies the colour.
        /// </summary>
        public event EventHandler ColorChanged;

        public static VisualSettings FromJsonBag(JsonBag bag, System.Version coreVersion)
        {
            // A null bag gives a plain default instance rather than an exception.
            if (bag == null) { return new VisualSettings(); }

            var type = bag.GetValue<string>(SettingKey.Type.ToString());
            // The saved name is the one ToJsonBag wrote with GetType().ToString(). If it does not
            // resolve to VisualSettings or a subclass, the result falls back to the default
            // instance.
            var settingsType = Type.GetType(type);
            // Activator needs the resolved type to have a constructor taking (JsonBag, Version),
            // otherwise it throws MissingMethodException.
            if (settingsType != null && typeof(VisualSettings).IsAssignableFrom(settingsType))
                return (VisualSettings)Activator.CreateInstance(settingsType, bag, coreVersion);
            else
                return new VisualSettings();
        }

        public static async Task<VisualSettings> VisualSettingsFromJson(JsonReader jr)
        {
            bool autoAssignColor = true;
            // This round trip through bytes yields 255, the value used whenever Color is absent or
            // null.
            int color = BitConverter.ToInt32(BitConverter.GetBytes(255u), 0);
            int lineWidth = 1;
            Symbol symbolType = Symbol.Square;
            Size symbolSize = new Size(5, 5);
            bool symbolFill = true;
            bool noLine = false;

            // Each recognised property calls this callback once. Keys with no case here, such as
            // Type, are ignored, and null tokens fall back to the same defaults as the locals
            // above.
            await JsonReaderExtensions.ReadEnumPropertiesAsync<SettingKey>(jr, async key =>
            {
                switch (key)
                {
                    case SettingKey.AutoAssignColor:
                        autoAssignColor = await jr.ReadAsBooleanAsync().ConfigureAwait(false) ?? true;
                        break;
                    case SettingKey.Color:
                        color = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? BitConverter.ToInt32(BitConverter.GetBytes(255u), 0);
                        break;
                    case SettingKey.LineWidth:
                        lineWidth = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 1;
                        break;
                    case SettingKey.SymbolSize:
                        // One stored number is used for both width and height, so 7 becomes a 7x7
                        // symbol.
                        int i = await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 5;
                        symbolSize = new Size(i, i);
                        break;
                    case SettingKey.SymbolType:
                        // A null value falls back to 0, which is Symbol.Square.
                        symbolType = (Symbol)(await jr.ReadAsInt32Async().ConfigureAwait(false) ?? 0);
                        break;
                    case SettingKey.SymbolFill:
                        symbolFill = await jr.ReadAsBooleanAsync().ConfigureAwait(false) ?? true;
                        break;
                    case SettingKey.NoLine:
                        noLine = await jr.ReadAsBooleanAsync().ConfigureAwait(false) ?? false;
                        break;
                }
            }, false).ConfigureAwait(false);

            // The setters used by this initializer already clear UseDefaultSettings and fire
            // VisualSettingsChanged. Nobody can be subscribed yet, so the events reach no one, and
            // the final UseDefaultSettings = false just makes the flag explicit.
            VisualSettings newSettings = new VisualSettings()
            {
                AutoAssignColor = autoAssignColor,
                Color = color,
                SymbolType = symbolType,
                SymbolFill = symbolFill,
                LineWidth = lineWidth,
                SymbolSize = symbolSize,
                HideCurveLine = noLine,
                UseDefaultSettings = false
            };
            return newSettings;
        }

        public virtual JsonBag ToJsonBag()
        {
            JsonBag serialized = new JsonBag();
            // The key "Type" matches SettingKey.Type.ToString(), which FromJsonBag reads back.
            serialized[nameof(Type)] = GetType().ToString();
            serialized[nameof(AutoAssignColor)] = AutoAssignColor;
            // Colour is stored as a decimal string, while every other numeric setting is stored as
            // a number.
            serialized[nameof(Color)] = Color.ToString();
            serialized[nameof(LineWidth)] = LineWidth;
            // Only the width is kept, because the readers rebuild a square size from a single
            // number.
            serialized[nameof(SymbolSize)] = SymbolSize.Width;
            serialized[nameof(SymbolType)] = (int)SymbolType;
            serialized[nameof(SymbolFill)] = SymbolFill;
            // Stored under "NoLine", not "HideCurveLine", so that the key matches
            // SettingKey.NoLine.
            serialized[nameof(SettingKey.NoLine)] = HideCurveLine;
            return serialized;
        }

        public static VisualSettings GetVisualSettingsFastDraw()
        {
            // The setters below clear UseDefaultSettings, so the result counts as explicitly
            // styled.
            var newSettings = new VisualSettings();
            newSettings.LineWidth = 1;
            newSettings.SymbolType = Symbol.Square;
            newSettings.SymbolSize = new Size(5, 5);
            return newSettings;
        }
        #endregion

        #region " Properties "

        /// <summary>
        /// Setting this property raises no event. It also has no effect on the other values.
        /// </summary>
        public bool UseDefaultSettings
        {
            get { return mvarUseDefaultSettings; }
            set { mvarUseDefaultSettings = value; }
        }

        public bool AutoAssignColor
        {
            get { return mvarAutoAssignColor; }
            // Unlike the symbol and line setters, this one leaves UseDefaultSettings unchanged.
            set
            {
                mvarAutoAssignColor = value;
                OnVisualSettingsChanged();
            }
        }

        public int Color
        {
            get { return mvarColor; }
            // Leaves UseDefaultSettings unchanged. ColorChanged fires before the general change
            // event, so colour listeners run first.
            set
            {
                mvarColor = value;
                ColorChanged?.Invoke(this, EventArgs.Empty);
                OnVisualSettingsChanged();
            }
        }

        public Symbol SymbolType
        {
            get { return mvarSymbolType; }
            set
            {
                mvarSymbolType = value;
                mvarUseDefaultSettings = false;
                OnVisualSettingsChanged();
            }
        }

        public bool SymbolFill
        {
            get { return mvarSymbolFill; }
            set
            {
                mvarSymbolFill = value;
                mvarUseDefaultSettings = false;
                OnVisualSettingsChanged();
            }
        }

        public Size SymbolSize
        {
            get { return mvarSymbolSize; }
            set
            {
                mvarSymbolSize = value;
                mvarUseDefaultSettings = false;
                OnVisualSettingsChanged();
            }
        }

        public int LineWidth
        {
            get { return mvarLineWidth; }
            set
            {
                mvarLineWidth = value;
                mvarUseDefaultSettings = false;
                OnVisualSettingsChanged();
            }
        }

        public bool HideCurveLine
        {
            get { return mvarHideCurveLine; }
            set
            {
                mvarHideCurveLine = value;
                mvarUseDefaultSettings = false;
                OnVisualSettingsChanged();
            }
        }
            #endregion

        #region " Constructors & Destructor "

        /// <summary>
        /// Subclasses may override this to react to a change, but they must call the base method or
        /// subscribers will not be notified.
        /// </summary>
        protected virtual void OnVisualSettingsChanged()
        {
            VisualSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // Dropping all subscribers stops change notifications. The object can still be read
            // and written afterwards.
            ColorChanged = null;
            VisualSettingsChanged = null;
        }

        #endregion

        #region " Methods "

        public VisualSettings Clone()
        {
            // Which state reaches the copy depends on the copy constructor, and the events are not
            // part of it.
            var newSettings = new VisualSettings(this);
            return newSettings;
        }

        /// <summary>
        /// Writes the fields directly, so only one VisualSettingsChanged is raised, ColorChanged is
        /// never raised and UseDefaultSettings keeps its value. With the defaults, colour and
        /// auto-colour stay as they are while the symbol type is copied. A null newSettings throws
        /// NullReferenceException before any field changes.
        /// </summary>
        public void CopyAppearance(VisualSettings newSettings, bool includeColor = false, bool includeSymbolType = true)
        {
            mvarSymbolFill = newSettings.SymbolFill;
            mvarHideCurveLine = newSettings.HideCurveLine;
            mvarSymbolSize = newSettings.SymbolSize;
            if (includeSymbolType) { mvarSymbolType = newSettings.SymbolType; }
            mvarLineWidth = newSettings.LineWidth;
            if (includeColor)
            {
                mvarAutoAssignColor = newSettings.AutoAssignColor;
                mvarColor = newSettings.Color;
            }
            OnVisualSettingsChanged();
        }


        #endregion

        #region " Variables "
        // instance variables to contain settings

        /// <summary>
        /// Indicates whether the default visual settings are used or these visual settings.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mvarUseDefaultSettings;
        /// <summary>
        /// Indicates whether the color of the object is automatically assigned
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mvarAutoAssignColor;
        /// <summary>
        /// Integer containing the .NET color value for the object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mvarColor;
        /// <summary>
        /// Symbol type enumeration value for the object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Symbol mvarSymbolType;
        /// <summary>
        /// Whether symbols are drawn filled rather than as outlines.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mvarSymbolFill;
        /// <summary>
        /// Symbol size for the object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Size mvarSymbolSize;
        /// <summary>
        /// Integer containing the line width.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mvarLineWidth;
        /// <summary>
        /// Boolean indicating whether to hide the curve line
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mvarHideCurveLine;

        // note value is used during deserialization, don't change order
        private enum SettingKey
        {
            /// <summary>
            /// Names from ToString serve as JsonBag keys (for example "Type" and "NoLine"), so
            /// renaming a member breaks reading saved bags.
            /// </summary>
            Type = 0,
            AutoAssignColor = 1,
            Color = 2,
            LineWidth = 3,
            SymbolSize = 4,
            SymbolType = 5,
            SymbolFill = 6,
            NoLine = 7
        }

        public enum Symbol
        {
            /// <summary>
            /// These numeric values are written by ToJsonBag and cast back when reading, so
            /// changing them alters saved files.
            /// </summary>
            Square = 0,
            Diamond = 1,
            Triangle = 2,
            Circle = 3,
            None = 4
        }

        #endregion
    }
}
