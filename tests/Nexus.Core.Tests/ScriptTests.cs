/*
 * Checks how a Script splits full code into its tagged user and clean-up regions and merges them
 * back into a template, and how names are turned into valid variable names.
 */
using System;
using Nexus.Core.Scripts.Shared;
using Nexus.Core.Scripts.Shared.ScriptDescription;
using Nexus.Core.Scripts.Shared.ScriptDescription.Tagging;

namespace Nexus.Core.Tests;

public class ScriptTests
{
    /// <summary>
    /// Builds a template with both regions; the clean-up tags and their body are indented by four
    /// spaces, as inside a function.
    /// </summary>
    private static string Code(string user, string cleanup) =>
        "import numpy\n" +
        ScriptTags.UserCode.Begin + "\n" + user + ScriptTags.UserCode.End + "\n" +
        "run()\n" +
        "    " + ScriptTags.CleanUpCode.Begin + "\n" + cleanup + "    " + ScriptTags.CleanUpCode.End + "\n";

    [Fact]
    public void CodeIsSplitIntoTaggedRegionsAndMergedBackIntoTheTemplate()
    {
        var written = Code("x = 1\ny = x + 1\n", "    del x\n");
        var script = new Script();

        script.SetCode(written);

        Assert.Equal("x = 1\ny = x + 1\n", script.UserDefinedCode);
        Assert.Equal("    del x\n", script.CleanUpCode);
        // Merging the stored regions into a template with empty regions reproduces the code that
        // was read, byte for byte.
        Assert.Equal(written, script.GetScriptCode(Code("", "")));
    }

    [Fact]
    public void EmptyOrUnclosedRegionLeavesTheTemplateRegion()
    {
        var script = new Script();
        // The user region is opened but never closed, so nothing is taken from it.
        script.SetCode("import numpy\n" + ScriptTags.UserCode.Begin + "\nx = 1\n");
        Assert.Equal("", script.UserDefinedCode);
        var template = Code("pass\n", "pass\n");
        // Both stored regions are empty, so the template's own region text is kept.
        Assert.Equal(template, script.GetScriptCode(template));
    }

    [Fact]
    public void ToValidVariableName_ReplacesInvalidCharactersAndRefusesEmpty()
    {
        // Each invalid character becomes an underscore, and a name that starts with something
        // other than a letter gets one more in front, as "3 volts" and "-x" show.
        Assert.Equal("_3_volts", "3 volts".ToValidVariableName());
        Assert.Equal("__x", "-x".ToValidVariableName());
        Assert.Equal("I_mA_", "I(mA)".ToValidVariableName());
        Assert.Throws<ArgumentException>(() => "".ToValidVariableName());
    }
}
