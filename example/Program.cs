/*
 * Console demo that takes one output folder and runs four steps in order: change events of an
 * observable dictionary, a CSV file read into Pump objects, the event log's trace file, and two
 * sample data blocks exported for AlarmWorX, Kepware and WinCC. With a wrong argument count it
 * prints a usage line and returns 1; otherwise it returns 0. The export engines report their
 * errors to ConsoleErrorHandler, which prints only the exception message.
 */
using System;
using System.IO;
using Renvarel.IO;
using Renvarel.Logging;
using Renvarel.Siemens.Common.Plc;
using Renvarel.Siemens.Portal.Plc;
using Renvarel.SiemensToolbox.Base.Interfaces;
using Renvarel.SiemensToolbox.Export.Base;
using Renvarel.SiemensToolbox.Export.Engines;
using Renvarel.Wpf.Collections;

namespace Example
{
    public class Pump
    {
        public string Name { get; set; }

        [Field("Flow", Pattern = @"\d+")]
        public int Flow { get; set; }
    }

    internal class ConsoleErrorHandler : IErrorHandler
    {
        public void DisplayError(Exception exception, string message)
        {
            Console.WriteLine($"Error: {exception.Message}");
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <output folder>");
                return 1;
            }
            // CreateDirectory also accepts a folder that already exists, and FullName makes every
            // later path absolute.
            var folder = Directory.CreateDirectory(args[0]).FullName;

            // 1. An observable dictionary announces each change.
            var settings = new ObservableDictionary<string, int>();
            settings.CollectionChanged += (sender, e) => Console.WriteLine($"Dictionary: {e.Action}");
            // Adds, replaces and removes one key; the handler prints the action of each event the
            // dictionary raises.
            settings["pump"] = 1;
            settings["pump"] = 2;
            settings.Remove("pump");

            // 2. A CSV file read back into classes.
            var csv = Path.Combine(folder, "pumps.csv");
            // The Flow cells carry a unit, and the \d+ Pattern on Pump.Flow keeps only the matched
            // digits, so 120 l/min is read as 120.
            File.WriteAllText(csv, "Name,Flow\nP-101,120 l/min\nP-102,85 l/min\n");
            foreach (var pump in new DelimitedFileParser().ParseAll<Pump>(csv))
                Console.WriteLine($"Row: {pump.Name} {pump.Flow}");

            // 3. The event log writes TraceLog.txt into the folder.
            EventLog.Initialize(folder, "1.0");
            EventLog.LogInfo("example ran");
            // Flush makes NLog write its pending entries before the file path is printed.
            NLog.LogManager.Flush();
            Console.WriteLine("Written: " + Path.Combine(folder, "TraceLog.txt"));

            // 4. A PLC's data blocks exported for AlarmWorX, Kepware and WinCC.
            var plc = new PortalPlc("PLC_1") { OpcServerPath = "Kepware.KEPServerEX.V6.PLC_1" };
            plc.DataBlocks.Add(new DataBlock("Alarms", 1)
            {
                Children = { new DataEntry("Overheat", DataType.Bool, "Motor overheated"), new DataEntry("EStop", DataType.Bool, "Emergency stop") }
            });
            // In Kepware terms Running sits at DB2.DBX0.0 and Speed at DB2.DBW2, since the Int
            // rounds up to bit 16. The struct ends padded at bit 32, so Flow sits at DB2.DBD4.
            plc.DataBlocks.Add(new DataBlock("Line", 2)
            {
                Children =
                {
                    new DataEntry("Motor", DataType.Struct)
                    {
                        Children = { new DataEntry("Running", DataType.Bool, "Motor running"), new DataEntry("Speed", DataType.Int, "Speed in rpm") }
                    },
                    new DataEntry("Flow", DataType.Real, "Flow in l/min")
                }
            });
            var errors = new ConsoleErrorHandler();
            Export(new AlarmworxExportEngine(plc, errors), Path.Combine(folder, "alarmworx.csv"));
            Export(new KepwareExportEngine(plc, errors), Path.Combine(folder, "kepware.csv"));
            Export(new WinCCPortalExportEngine(plc, errors), Path.Combine(folder, "wincc.xlsx"));
            // The .txt extension is refused: the error goes to ConsoleErrorHandler, no file is
            // written and Export prints no Written line.
            Export(new KepwareExportEngine(plc, errors), Path.Combine(folder, "kepware.txt"));
            return 0;
        }

        private static void Export(ExportEngineBase engine, string path)
        {
            engine.Export(path);
            if (File.Exists(path))
                Console.WriteLine("Written: " + path);
        }
    }
}
