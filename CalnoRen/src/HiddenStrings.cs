// The first commit looks its own strings up by number (StringTable, ResourceStrings, LiteralStrings),
// but the table they read is not in the tree. These look-ups hold no table and decode nothing: each
// returns a marker that names the hidden string's number, so callers still get a distinct text.
// They stand in the global namespace, where the code reaches them from every namespace.
internal static class HiddenString
{
    internal static string Marker(int id) => "[hidden string " + id + "]";
    internal static string Marker(string name) => "[hidden string " + name + "]";
}

public static class StringTable
{
    public static string Get(int id) => HiddenString.Marker(id);
    public static string GetString(int id) => HiddenString.Marker(id);
}

public static class ResourceStrings
{
    public static string GetString(int id) => HiddenString.Marker(id);
    public static string IndexX => HiddenString.Marker(nameof(IndexX));
    public static string InverseDerivative => HiddenString.Marker(nameof(InverseDerivative));
    public static string GainedInvalidData => HiddenString.Marker(nameof(GainedInvalidData));
}

public static class LiteralStrings
{
    public static string Get(int id) => HiddenString.Marker(id);
}
