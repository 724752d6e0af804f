// Start of the PSTouch app on the Android stand-in. One command a line from stdin:
//   tap ID | type ID TEXT | row ID N | drag ID N M | swipe ID N | menu TITLE-OR-ID | dialog BUTTON-TEXT | back | tab Plot_Tab|Method_Tab|Analysis_Tab
//   open PATH | usb plug | usb unplug | bt add | wait MS | screen | quit
// ID is a Resource.Id name, or for tap, type and row a row's label text ("Scan rate", in quotes when it holds spaces).
// drag presses the Nth view named ID (from 0), moves its row of a list to position M and lets go; swipe swipes its row away.
// open hands the app a file as another app would (a view intent). After each command the visible screen is printed.
using System;
using System.Linq;

namespace PSTouchHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using var host = new AppHost(args.Length > 0 ? args[0] : null);
            try
            {
                host.Start();
            }
            catch (Exception e)
            {
                // the app stopped while starting, as Android would report it
                Console.WriteLine("PSTouch has stopped: " + e);
                return 1;
            }
            Console.WriteLine(host.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // the command, its first argument (a label in quotes may hold spaces) and the rest
                var parts = System.Text.RegularExpressions.Regex.Match(line.Trim(), "^(\\S+)(?:\\s+(?:\"([^\"]*)\"|(\\S+)))?(?:\\s+(.*))?$").Groups
                    .Cast<System.Text.RegularExpressions.Group>().Skip(1).Where(g => g.Success).Select(g => g.Value).ToArray();
                if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                if (parts[0] == "quit") break;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    switch (parts[0])
                    {
                        case "tap": host.Tap(parts[1]); break;
                        case "type": host.Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                        case "row": host.Row(parts[1], int.Parse(parts[2])); break;
                        case "drag": host.Drag(parts[1], int.Parse(parts[2].Split(' ')[0]), int.Parse(parts[2].Split(' ')[1])); break;
                        case "swipe": host.Swipe(parts[1], int.Parse(parts[2])); break;
                        case "menu": host.Menu(line.Trim().Substring(5)); break;
                        case "back": host.Back(); break;
                        case "dialog": host.Answer(line.Trim().Substring(7)); break;
                        case "open": host.Open(line.Trim().Substring(5)); break;
                        case "tab": Android.StandIn.MainThread.Invoke(() => host.Main.TabHost.SetCurrentTabByTag(parts[1])); AppHost.Idle(); break;
                        case "usb": if (parts[1] == "plug") host.PlugUsb(); else host.UnplugUsb(); break;
                        case "bt": host.AddBluetooth(); break;
                        case "wait": System.Threading.Thread.Sleep(int.Parse(parts[1])); AppHost.Idle(); break;
                        case "screen": break;
                        default: Console.WriteLine("unknown command"); continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                Console.WriteLine(host.Screen());
            }
            return 0;
        }
    }
}
