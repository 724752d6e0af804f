// The product's localized texts (PSLocalizedStrings) are a resource that is not in the tree. Like
// the StringTable look-ups, this holds no text: each entry is the marker of a hidden string.
namespace CalnoRen.Localization
{
    internal static class PSLocalizedStrings
    {
        internal static string CommManagerDeviceConnectError => HiddenString.Marker(nameof(CommManagerDeviceConnectError));
    }
}

namespace CalnoRen.Comm
{
    /// <summary>Exception texts of the product (a resource not in the tree): markers of hidden strings.</summary>
    internal static class ResourcesT
    {
        internal static class Exceptions
        {
            internal static string SyncPinException => HiddenString.Marker(nameof(SyncPinException));
        }
    }
}

namespace CalnoRen.Comm
{
    /// <summary>Names of the data a script sends (a resource not in the tree): markers of hidden strings.</summary>
    internal static class MSPackageKeys
    {
        internal static string PotentialEAC => HiddenString.Marker(nameof(PotentialEAC));
        internal static string PotentialWE => HiddenString.Marker(nameof(PotentialWE));
        internal static string PotentialDC => HiddenString.Marker(nameof(PotentialDC));
        internal static string CurrentDC => HiddenString.Marker(nameof(CurrentDC));
        internal static string CurrentWE => HiddenString.Marker(nameof(CurrentWE));
    }
}

namespace CalnoRen.Comm.Language
{
    /// <summary>Texts of the application (a resource not in the tree): markers of hidden strings.</summary>
    internal static class AppStrings
    {
        internal static System.Collections.Generic.IReadOnlyDictionary<string, string> SynthesizedNames { get; } = new HiddenNames();

        private sealed class HiddenNames : System.Collections.Generic.Dictionary<string, string>, System.Collections.Generic.IReadOnlyDictionary<string, string>
        {
            string System.Collections.Generic.IReadOnlyDictionary<string, string>.this[string key] => HiddenString.Marker(key);
        }
    }
}
