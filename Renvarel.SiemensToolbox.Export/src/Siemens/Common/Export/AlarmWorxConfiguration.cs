/*
 * Turns each Bool entry of the given blocks into an AlarmWorX digital alarm row and writes the
 * rows as CSV through ExportFile, which checks for a .csv path and wraps any failure in a
 * SiemensException.
 */
using System.Collections.Generic;
using System.Linq;
using Renvarel.Siemens.Common.Export.Base;
using Renvarel.Siemens.Common.Plc;
using Renvarel.Siemens.Portal.Plc;

namespace Renvarel.Siemens.Common.Export
{
    /// <summary>
    /// Writes the AlarmWorX import file (.csv): one digital alarm for every Bool entry.
    /// </summary>
    public static class AlarmWorxConfiguration
    {
        private static readonly string[] ColumnHeaders =
        {
            "Name", "Description", "Input1", "Enabled", "DIG_Limit", "DIG_Severity", "DIG_RequiresAck", "DIG_MsgText"
        };

        public static void Create(IEnumerable<DataBlock> dataBlocks, string path, string opcServerPath, PortalPlc plc)
        {
            // The query runs only when the write action runs, which is after the path check. A tag
            // Alarms.EStop with server path S gets the input S.Alarms.EStop.
            ExportFile.Write(path, "csv", () => ExportFile.WriteCsv(path, ColumnHeaders,
                from block in dataBlocks
                from tag in block.Tags()
                where tag.Entry.DataType == DataType.Bool
                select new[] { tag.Path, tag.Entry.Comment, opcServerPath + "." + tag.Path, "1", "1", "500", "1", tag.Entry.Comment }));
        }
    }
}
