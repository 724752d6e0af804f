// The first commit reads some of its texts from look-ups whose table is not in the tree
// (StringResources.Lookup by number, the StringResource texts). These hold no table and decode
// nothing: each returns a marker naming the hidden text, as CalnoRen's look-ups do.

/// <summary>Number look-up of hidden strings (reached from every namespace).</summary>
public static class StringResources
{
    public static string Lookup(int id) => "[hidden string " + id + "]";
}

namespace CalnoRen.CalbeNia
{
    /// <summary>Texts of LoadSaveHelperFunctions' errors.</summary>
    internal static class StringResource
    {
        public const string STR_Add_Error = "[hidden string StringResource.STR_Add_Error]";
        public const string STR_Add_MixedError = "[hidden string StringResource.STR_Add_MixedError]";
    }
}
