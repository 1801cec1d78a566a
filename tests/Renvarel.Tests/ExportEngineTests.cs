/*
 * Runs the AlarmWorX, Kepware and WinCC export engines on small PortalPlc projects and compares
 * the written files line by line, tracing S7 addresses, CSV quoting and HMI tag names. A recording
 * error handler lets each test assert that an export reported no error, or exactly one. Each
 * engine receives the PLC through IProjectManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Renvarel.Siemens.Common.Base;
using Renvarel.Siemens.Common.Plc;
using Renvarel.Siemens.Portal.Plc;
using Renvarel.SiemensToolbox.Base.Interfaces;
using Renvarel.SiemensToolbox.Export.Base;
using Renvarel.SiemensToolbox.Export.Engines;
using Xunit;

namespace Renvarel.Tests
{
    public class ExportEngineTests
    {
        // The toolbox's screen implements IErrorHandler; the tests record what it would show.
        private class RecordingErrorHandler : IErrorHandler
        {
            /// <summary>
            /// Only the exceptions are kept; the message argument is ignored.
            /// </summary>
            public List<Exception> Errors { get; } = new List<Exception>();

            public void DisplayError(Exception exception, string message) => Errors.Add(exception);
        }

        private readonly RecordingErrorHandler _errors = new RecordingErrorHandler();

        /// <summary>
        /// xUnit builds a new instance per test, so each test writes into its own fresh temporary
        /// folder with an empty error list.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private static PortalPlc Plc()
        {
            // Fault's comment holds a comma and quotes to exercise CSV quoting. Current is a Real
            // inside a struct and Speed is an Int, so the exports include non-Bool tags.
            var plc = new PortalPlc("PLC_1") { OpcServerPath = "Kepware.KEPServerEX.V6.Line1" };
            plc.DataBlocks.Add(new DataBlock("Alarms", 10)
            {
                Children =
                {
                    new DataEntry("Motor1", DataType.Struct)
                    {
                        Children =
                        {
                            new DataEntry("Fault", DataType.Bool, "Motor 1 fault, \"trip\""),
                            new DataEntry("Current", DataType.Real, "Motor 1 current")
                        }
                    },
                    new DataEntry("EStop", DataType.Bool, "Emergency stop")
                }
            });
            plc.DataBlocks.Add(new DataBlock("Values", 11) { Children = { new DataEntry("Speed", DataType.Int, "Line speed") } });
            return plc;
        }

        /// <summary>
        /// Builds fresh engines on each call, keyed by the names the tests use.
        /// </summary>
        private static Dictionary<string, ExportEngineBase> Engines(IProjectManager plc, IErrorHandler errors) => new Dictionary<string, ExportEngineBase>
        {
            { "AlarmWorX", new AlarmworxExportEngine(plc, errors) },
            { "Kepware", new KepwareExportEngine(plc, errors) },
            { "WinCC", new WinCCPortalExportEngine(plc, errors) }
        };

        private string[] ExportCsv(string engine, PortalPlc plc)
        {
            var path = Path.Combine(_folder, engine + ".csv");
            // Errors are checked before reading, so a refused export fails here rather than on a
            // missing file.
            Engines(plc, _errors)[engine].Export(path);
            Assert.Empty(_errors.Errors);
            return File.ReadAllLines(path);
        }

        [Fact]
        public void AlarmWorxExportWritesADigitalAlarmForEachBool()
        {
            // Only the two Bools appear. The quoted comment is wrapped in quotes with its own
            // quotes doubled, in both the description and message columns.
            Assert.Equal(new[]
            {
                "Name,Description,Input1,Enabled,DIG_Limit,DIG_Severity,DIG_RequiresAck,DIG_MsgText",
                "Alarms.Motor1.Fault,\"Motor 1 fault, \"\"trip\"\"\",Kepware.KEPServerEX.V6.Line1.Alarms.Motor1.Fault,1,1,500,1,\"Motor 1 fault, \"\"trip\"\"\"",
                "Alarms.EStop,Emergency stop,Kepware.KEPServerEX.V6.Line1.Alarms.EStop,1,1,500,1,Emergency stop"
            }, ExportCsv("AlarmWorX", Plc()));
        }

        [Fact]
        public void KepwareExportWritesATagForEachValueAtItsAddress()
        {
            // Fault is at bit 0, and Current rounds up to bit 16, which is byte 2. The struct ends
            // at bit 48, so EStop is DBX6.0. Values starts again at 0.
            Assert.Equal(new[]
            {
                "Tag Name,Address,Data Type,Respect Data Type,Client Access,Scan Rate,Scaling,Raw Low,Raw High,Scaled Low,Scaled High,Scaled Data Type,Clamp Low,Clamp High,Eng Units,Description",
                "Alarms.Motor1.Fault,DB10.DBX0.0,Boolean,1,R/W,100,,,,,,,,,,\"Motor 1 fault, \"\"trip\"\"\"",
                "Alarms.Motor1.Current,DB10.DBD2,Float,1,R/W,100,,,,,,,,,,Motor 1 current",
                "Alarms.EStop,DB10.DBX6.0,Boolean,1,R/W,100,,,,,,,,,,Emergency stop",
                "Values.Speed,DB11.DBW0,Short,1,R/W,100,,,,,,,,,,Line speed"
            }, ExportCsv("Kepware", Plc()));
        }

        [Fact]
        public void KepwareAddressesFollowTheStandardBlockLayout()
        {
            var plc = new PortalPlc("PLC_1");
            plc.DataBlocks.Add(new DataBlock("DB5", 5)
            {
                Children =
                {
                    new DataEntry("a", DataType.Bool),
                    new DataEntry("b", DataType.Bool),
                    new DataEntry("c", DataType.Int),
                    new DataEntry("s", DataType.Struct) { Children = { new DataEntry("d", DataType.Bool) } },
                    new DataEntry("e", DataType.Real),
                    new DataEntry("f", DataType.Bool),
                    new DataEntry("g", DataType.Byte),
                    new DataEntry("h", DataType.Byte),
                    new DataEntry("i", DataType.Word),
                    new DataEntry("j", DataType.DInt),
                    new DataEntry("k", DataType.Byte),
                    new DataEntry("l", DataType.DWord)
                }
            });

            // Splitting on commas works here because these entries have no comments, which export
            // as empty fields.
            var rows = ExportCsv("Kepware", plc).Skip(1).Select(row => row.Split(','));

            // Traced bit offsets: a is at 0, b at 1, and c rounds to 16 (byte 2). s starts at 32
            // with d there, and the struct ends at 33, padded to 48. e is at 48 (byte 6) and f at
            // 80 (byte 10). g rounds to 88 (byte 11), h is at 96, i rounds to 112 (byte 14), j is
            // at 128 (byte 16), k at 160 (byte 20), and l rounds to 176 (byte 22).
            Assert.Equal(new[]
            {
                "DB5.DBX0.0 Boolean", "DB5.DBX0.1 Boolean", "DB5.DBW2 Short", "DB5.DBX4.0 Boolean", "DB5.DBD6 Float", "DB5.DBX10.0 Boolean",
                "DB5.DBB11 Byte", "DB5.DBB12 Byte", "DB5.DBW14 Word", "DB5.DBD16 Long", "DB5.DBB20 Byte", "DB5.DBD22 DWord"
            }, rows.Select(row => row[1] + " " + row[2]));
        }

        [Fact]
        public void WinCCExportWritesTheHmiTagSheet()
        {
            var path = Path.Combine(_folder, "tags.xlsx");
            new WinCCPortalExportEngine(Plc(), _errors).Export(path);
            Assert.Empty(_errors.Errors);

            using (var workbook = new XLWorkbook(path))
            {
                // Takes cells 1 to 8 of every used row, header included, joined with bars.
                var rows = workbook.Worksheet("Hmi Tags").RowsUsed().Select(row => string.Join("|", row.Cells(1, 8).Select(cell => cell.GetString())));
                // Dots become underscores in the name and the block name is quoted in the PLC tag.
                // The comment is stored as it is, without CSV quoting.
                Assert.Equal(new[]
                {
                    "Name|Path|Connection|PLC tag|DataType|Access Method|Acquisition cycle|Comment",
                    "Alarms_Motor1_Fault|Default tag table|PLC_1|\"Alarms\".Motor1.Fault|Bool|<symbolic access>|1 s|Motor 1 fault, \"trip\"",
                    "Alarms_Motor1_Current|Default tag table|PLC_1|\"Alarms\".Motor1.Current|Real|<symbolic access>|1 s|Motor 1 current",
                    "Alarms_EStop|Default tag table|PLC_1|\"Alarms\".EStop|Bool|<symbolic access>|1 s|Emergency stop",
                    "Values_Speed|Default tag table|PLC_1|\"Values\".Speed|Int|<symbolic access>|1 s|Line speed"
                }, rows);
            }
        }

        /// <summary>
        /// Each engine gets another engine's extension. The failure must reach the handler as a
        /// single SiemensException wrapping the ArgumentException from the path check, with no file
        /// left behind.
        /// </summary>
        [Theory]
        [InlineData("AlarmWorX", "tags.xlsx")]
        [InlineData("Kepware", "tags.txt")]
        [InlineData("WinCC", "tags.csv")]
        public void AWrongExtensionReachesTheErrorHandlerAndWritesNothing(string engine, string file)
        {
            var path = Path.Combine(_folder, file);

            Engines(Plc(), _errors)[engine].Export(path);

            var error = Assert.IsType<SiemensException>(Assert.Single(_errors.Errors));
            Assert.IsType<ArgumentException>(error.InnerException);
            Assert.False(File.Exists(path));
        }
    }
}
