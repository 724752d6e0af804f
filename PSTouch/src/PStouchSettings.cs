/*
 * Exposes the app's stored preferences as typed properties over the Settings base. Every property
 * getter calls a typed Get method with a key equal to the property's own name and a fallback
 * value, and its setter calls the matching Set method with the same key. Changing a key string
 * therefore changes which stored value is read. Two async methods instead forward the analytics
 * switch to App Center Analytics, which keeps that state outside this store. No property checks
 * ranges or links to another, so callers must keep related values consistent.
 */
using CalnoRen.CalbeNia.Utils;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.calnoren.pstouch
{
    public class PStouchSettings : Settings
    {
        /// <summary>
        /// Passes the fixed name "com.calnoren.pstouch" to the base and does nothing else, so the
        /// defaults below are supplied only at the moment each getter runs.
        /// </summary>
        public PStouchSettings() : base("com.calnoren.pstouch")
        {
        }

        
        /// <summary>
        /// Reads as true until something stores false, so the setter is what ends the first-start
        /// state.
        /// </summary>
        public bool FirstStartAfterInstall
        {
            get => GetBool("FirstStartAfterInstall", true);
            set => SetBool("FirstStartAfterInstall", value);
        }

        /// <summary>
        /// The fallback comes from the auxInputNames string-array resource through Context. Because
        /// C# evaluates arguments before the call, this resource lookup runs on every read, even
        /// when a stored list exists.
        /// </summary>
        public List<string> AuxInputTypes
        {
            get => GetStringCollection("AuxInputTypes", Context.Resources.GetStringArray(Resource.Array.auxInputNames));
            set => SetStringCollection("AuxInputTypes", value);
        }
        public string AuxInputTypeSelected
        {
            // As with AuxInputTypes, the resource string for the default is fetched on every read,
            // so Context must be usable whenever this getter runs.
            get => GetString("AuxInputTypeSelected", Context.Resources.GetString(Resource.String.AuxiliaryInput));
            set => SetString("AuxInputTypeSelected", value);
        }
        /// <summary>
        /// Index 0 means the first entry. Nothing here ties this index to AuxInputTypes or
        /// AuxInputTypeSelected, so code that changes one has to update the others itself.
        /// </summary>
        public int AuxInputSelectedIndex
        {
            get => GetInt("AuxInputSelectedIndex", 0);
            set => SetInt("AuxInputSelectedIndex", value);
        }
        public bool ShowAuxStatusbar
        {
            get => GetBool("ShowAuxStatusbar", false);
            set => SetBool("ShowAuxStatusbar", value);
        }

        public bool MultiplexerEnabled
        {
            get => GetBool("MultiplexerEnabled", false);
            set => SetBool("MultiplexerEnabled", value);
        }
        public int MultiplexerModel
        {
            get => GetInt("MultiplexerModel", 0);
            set => SetInt("MultiplexerModel", value);
        }
        public int MultiplexerChannels
        {
            // Defaults to 8 independently of MultiplexerModel, and no check keeps the two
            // consistent.
            get => GetInt("MultiplexerChannels", 8);
            set => SetInt("MultiplexerChannels", value);
        }
        public string Mux8R2Settings
        {
            get => GetString("Mux8R2Settings", "");
            set => SetString("Mux8R2Settings", value);
        }
        public bool StirrerEnabled
        {
            get => GetBool("StirrerEnabled", false);
            set => SetBool("StirrerEnabled", value);
        }
        public bool AutoSaveUse
        {
            get => GetBool("AutoSaveUse", false);
            set => SetBool("AutoSaveUse", value);
        }
        public string AutoSavePrefix
        {
            get => GetString("AutoSavePrefix", "autosave");
            set => SetString("AutoSavePrefix", value);
        }
        public string AutoSaveDirectory
        {
            get => GetString("AutoSaveDirectory", "");
            set => SetString("AutoSaveDirectory", value);
        }
        public int AutoSaveOutputFormats
        {
            // Kept as a plain int with default 1; the getter and setter store whatever encoding
            // callers use without interpreting it.
            get => GetInt("AutoSaveOutputFormats", 1);
            set => SetInt("AutoSaveOutputFormats", value);
        }
        public int EISCSVOutputColumns
        {
            // Whatever value is passed is stored unchanged. The default applies to every install
            // with no stored value, so editing it changes the CSV columns for those users.
            get => GetInt("EISCSVOutputColumns", 4221);
            set => SetInt("EISCSVOutputColumns", value);
        }
        public bool AutosaveSeparateCurves
        {
            get => GetBool("AutosaveSeparateCurves", false);
            set => SetBool("AutosaveSeparateCurves", value);
        }
        public bool AutosaveUseRecovery
        {
            get => GetBool("AutosaveUseRecovery", false);
            set => SetBool("AutosaveUseRecovery", value);
        }
        public string AutoSaveRecoveryFilePath
        {
            // An empty string is the no-path default, so callers must test for it before using the
            // value as a file path.
            get => GetString("AutoSaveRecoveryFilePath", "");
            set => SetString("AutoSaveRecoveryFilePath", value);
        }
        public int AutosaveRecoveryInterval
        {
            get => GetInt("AutosaveRecoveryInterval", 1);
            set => SetInt("AutosaveRecoveryInterval", value);
        }


        /// <summary>
        /// Awaits App Center's SetEnabledAsync directly. Nothing is written through SetBool, so
        /// this flag never appears in this settings store.
        /// </summary>
        public async Task SetAnalyticsEnabled(bool isEnabled)
        {
            await Analytics.SetEnabledAsync(isEnabled);
        }

        /// <summary>
        /// Returns App Center's own flag, so it reflects SetAnalyticsEnabled and any other caller
        /// of the SDK alike.
        /// </summary>
        public async Task<bool> GetAnalyticsIsEnabled()
        {
            return await Analytics.IsEnabledAsync();
        }





        public int PowerFreq
        {
            get => GetInt("PowerFreq", 50);
            set => SetInt("PowerFreq", value);
        }

        public bool SoundEnabled
        {
            get => GetBool("SoundEnabled", true);
            set => SetBool("SoundEnabled", value);
        }

        public string VersionString
        {
            get => GetString("VersionString", "");
            set => SetString("VersionString", value);
        }

        public int VersionCode
        {
            get => GetInt("VersionCode", 0);
            set => SetInt("VersionCode", value);
        }

        public bool InvertAxes
        {
            get => GetBool("InvertAxes", false);
            set => SetBool("InvertAxes", value);
        }

        public string LastLoadedAppMode
        {
            // If nothing is stored, "Scientific" is returned as the mode name.
            get => GetString("LastLoadedAppMode", "Scientific");
            set => SetString("LastLoadedAppMode", value);
        }

        public string LastLoadedMethod
        {
            // The default is a relative path to a demo method file, used until a loaded method is
            // stored.
            get => GetString("LastLoadedMethod", "DemoFiles/PSNoiseTest.psmethod");
            set => SetString("LastLoadedMethod", value);
        }

        public bool UseSmartScaling
        {
            get => GetBool("UseSmartScaling", true);
            set => SetBool("UseSmartScaling", value);
        }

        public bool HideTips
        {
            get => GetBool("HideTips", false);
            set => SetBool("HideTips", value);
        }

        public bool ShowCurvePointSymbols
        {
            get => GetBool("ShowCurvePointSymbols", false);
            set => SetBool("ShowCurvePointSymbols", value);
        }

        public bool ShowOrigins
        {
            get => GetBool("ShowOrigins", true);
            set => SetBool("ShowOrigins", value);
        }

        public bool ShowGrid
        {
            get => GetBool("ShowGrid", true);
            set => SetBool("ShowGrid", value);
        }

        public float DirectCanvasWidthHeightFactor
        {
            // Uses the float accessors, with 3f as the fallback when nothing is stored.
            get => GetFloat("DirectCanvasWidthHeightFactor", 3f);
            set => SetFloat("DirectCanvasWidthHeightFactor", value);
        }

        public bool IgnoreKeyboardRecommendation
        {
            get => GetBool("IgnoreKeyboardRecommendation", false);
            set => SetBool("IgnoreKeyboardRecommendation", value);
        }

        public bool IgnoreFileAccessWarning
        {
            get => GetBool("IgnoreFileAccessWarning", false);
            set => SetBool("IgnoreFileAccessWarning", value);
        }
    }
}
