/*
 * Builds one HMI tag row for each non-struct entry of the given blocks and saves the rows under a
 * header row to a single-sheet .xlsx workbook with ClosedXML. ExportFile checks the path first and
 * wraps any failure in a SiemensException.
 */
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Renvarel.Siemens.Common.Export.Base;
using Renvarel.Siemens.Common.Plc;
using Renvarel.Siemens.Portal;
using Renvarel.Siemens.Portal.Plc;

namespace Renvarel.Siemens.Common.Export
{
    /// <summary>
    /// Writes the WinCC (TIA Portal) HMI tag workbook (.xlsx): one tag for every entry that is not
    /// a struct, read from the PLC by its symbolic name.
    /// </summary>
    public static class WinccConfiguration
    {
        private static readonly string[] ColumnHeaders =
        {
            "Name", "Path", "Connection", "PLC tag", "DataType", "Access Method", "Acquisition cycle", "Comment"
        };

        public static void Create(IEnumerable<DataBlock> dataBlocks, string path, PortalPlc plc, WinccExportType exportType, TiaPortalVersion portalVersion)
        {
            ExportFile.Write(path, "xlsx", () =>
            {
                // Tag Alarms.Motor1.Fault of block Alarms gives the name Alarms_Motor1_Fault and
                // the PLC tag "Alarms".Motor1.Fault, because the block name is quoted and the rest
                // of the path is kept. A null plc leaves the connection blank.
                var rows = from block in dataBlocks
                           from tag in block.Tags()
                           select new[]
                           {
                               tag.Path.Replace('.', '_'),
                               "Default tag table",
                               plc?.Name ?? "",
                               "\"" + block.Name + "\"" + tag.Path.Substring(block.Name.Length),
                               tag.Entry.DataType.ToString(),
                               "<symbolic access>",
                               "1 s",
                               tag.Entry.Comment
                           };
                using (var workbook = new XLWorkbook())
                {
                    // The header and the rows are inserted together from cell A1, so the header is
                    // row 1.
                    workbook.AddWorksheet("Hmi Tags").Cell(1, 1).InsertData(new[] { ColumnHeaders }.Concat(rows));
                    workbook.SaveAs(path);
                }
            });
        }
    }
}
