/*
 * Returns a new empty process array for any name passed in.
 */
using System.Diagnostics;

internal static class ProcessFinder
{
    public static Process[] FindProcessesByName(string name)
    {
        return new Process[0];
    }
}
