/*
 * Checks that the Impulse and MMI CSV plug-ins each take only files in their own layout. Each
 * plug-in is offered the same three files: the Impulse sample, the MMI sample and a plain
 * two-column CSV. The file hashes of each load then show which files that plug-in took.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Nexus.Plugins.Tests.CsvAndResultPluginHost;

namespace Nexus.Plugins.Tests;

public class ImpulseMmiCsvTests
{
    [Fact]
    public async Task EachCsvPluginTakesOnlyItsOwnFiles()
    {
        var dir = NewDir();
        string Write(string name, string text) { var p = Path.Combine(dir, name); File.WriteAllText(p, text); return p; }
        var impulse = Write("Run2_data.csv", ImpulsePluginTests.Csv);
        var mmi = Write("cell.csv", MmiPluginTests.Csv);
        var neither = Write("plain.csv", "a,b\n1,2\n3,4\n");
        var files = new[] { impulse, mmi, neither };

        var byImpulse = await LoadFiles(Load("ImpulsePlugin.dll"), files);
        var byMmi = await LoadFiles(Load("MmiPlugin.dll"), files);

        // Each list must hold exactly the plug-in's own file, so a wrongly accepted file or a file
        // hashed twice fails the comparison.
        Assert.Equal(new[] { impulse }, byImpulse.Hashes.Select(h => h.FilePath));
        Assert.Equal(new[] { mmi }, byMmi.Hashes.Select(h => h.FilePath));
    }
}
