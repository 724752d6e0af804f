// The product's localized texts (PSLocalizedStrings) are a resource that is not in the tree. Like
// the StringTable look-ups, this holds no text: each entry is the marker of a hidden string.
namespace CalnoRen.Localization
{
    internal static class PSLocalizedStrings
    {
        internal static string CommManagerDeviceConnectError => HiddenString.Marker(nameof(CommManagerDeviceConnectError));
    }
}
