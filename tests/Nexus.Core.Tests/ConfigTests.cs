/*
 * Checks that setting the script environments root twice keeps only the last base path, with a
 * single "psenvironments" folder appended to it.
 */
using System.IO;
using Nexus.Core.Config;

namespace Nexus.Core.Tests;

public class ConfigTests
{
    [Fact]
    public void ScriptEnvironmentsRoot_AppendsItsFolderOnEachSetWithoutNesting()
    {
        var config = PythonFeatureConfig.Instance;
        config.ScriptEnvironmentsRootPath = "/data";
        config.ScriptEnvironmentsRootPath = "/work";
        Assert.Equal(Path.Combine("/work", "psenvironments"), config.ScriptEnvironmentsRootPath);
    }
}
