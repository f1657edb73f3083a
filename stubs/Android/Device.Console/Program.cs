// Stand-in of the Android host: the device program. Usage: StockRF.Device.Console [--data DEVICE_FOLDER (else $STOCKRF_DEVICE_DIR)] [--app HEAD.dll]
// Prints the screen, then reads one command a line: type N text, tap N, select N ROW, answer accept|cancel|CHOICE,
// back, key F1..F4, scan CODE, show, quit.
using System;
using System.IO;
using System.Reflection;

namespace StockRF.Device
{
    static class Program
    {
        static void Main(string[] args)
        {
            string app = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StockRF.Android.dll"), data = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--app") app = Path.GetFullPath(args[i + 1]);
            var terminal = new Terminal(Assembly.LoadFrom(app), data);
            // The screen alone goes to standard output; what the app itself prints goes to the log (standard error).
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            screen.Write(terminal.Start());
            string line;
            while (!terminal.Quit && (line = Console.ReadLine()) != null)
            {
                try { screen.Write(terminal.Run(line)); }
                catch (Exception e) { screen.WriteLine("? " + (e.InnerException ?? e).Message); }
            }
        }
    }
}
