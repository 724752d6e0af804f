// A caller of CalnoRen.Windows and CalnoRen.Windows.Devices (its BLE transport). Loads the .pssession named on the command line with
// LoadSaveHelperFunctions.LoadSessionFile and prints each measurement's MeasurementSet (one CurveTable a curve), then
// connects to the simulated instrument through CalnoRen.Windows' TCPDevice and CalnoRen.Windows.Devices' BLEDevice and prints where each connection ends.
// The instrument is the one CALNOREN_SIM names ("127.0.0.1:port", as the stand-ins read it); without that setting
// stubs/Instrument is started in this process on a free loopback port and CALNOREN_SIM is set to it.
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Windows;
using CalnoRen.Windows.Data;
using CalnoRen.Windows.Devices;
using Instrument;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: CalnoRenWindows <file.pssession>");
    return 2;
}

try
{
    SessionManager session = LoadSaveHelperFunctions.LoadSessionFile(args[0]);
    foreach (Measurement m in session)
    {
        var set = new MeasurementSet(m);
        Console.WriteLine($"measurement {m.Title} (table set {set.DataSetName}): {set.Tables.Count} curve table(s)");
        foreach (DataTable table in set.Tables)
        {
            Console.WriteLine($"  table {table.TableName}");
            Console.WriteLine("    " + string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                Console.WriteLine("    " + string.Join("\t", row.ItemArray));
        }
    }
}
catch (Exception e)
{
    Console.WriteLine($"load refused: {e.GetType().Name}: {e.Message}");
}

// The program and the instrument may share one process: enough pool threads that blocking reads do not hold polls back.
System.Threading.ThreadPool.SetMinThreads(16, 16);
TcpInstrumentServer started = null;
if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CALNOREN_SIM")))
{
    started = new TcpInstrumentServer(new SimulatedPotentiostat(), 0);
    Environment.SetEnvironmentVariable("CALNOREN_SIM", "127.0.0.1:" + started.Port);
}
Console.WriteLine("instrument at " + Environment.GetEnvironmentVariable("CALNOREN_SIM"));

await Connect(new TCPDevice(IPEndPoint.Parse(Environment.GetEnvironmentVariable("CALNOREN_SIM"))));
string errors = string.Empty;
var found = BLEDevice.DiscoverDevices(ref errors);
if (found.Count == 0)
    Console.WriteLine("no BLE device found " + errors);
foreach (Device device in found)
    await Connect(device);
started?.Dispose();
return 0;

static async Task Connect(Device device)
{
    Console.WriteLine("connecting through " + device);
    try
    {
        CommManager comm = await CommManager.CommManagerAsync(device);
        Console.WriteLine("  connected");
        comm.Dispose();
    }
    catch (Exception e)
    {
        Console.WriteLine($"  connection ended: {e.GetType().Name}: {e.Message}");
    }
}
