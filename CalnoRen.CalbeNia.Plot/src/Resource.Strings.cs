namespace CalnoRen.CalbeNia.Plot
{
    // The texts of the plot's resources are not in the tree (no table here): a look-up returns a
    // marker naming the hidden text, as CalnoRen's look-ups do; nothing is decoded.
    public partial class Resource
    {
        public static string GetResourceString(string name) => "[hidden string Resource." + name + "]";
    }

    internal static class Resources
    {
        public const string MemoryError = "[hidden string Resources.MemoryError]";
    }
}
