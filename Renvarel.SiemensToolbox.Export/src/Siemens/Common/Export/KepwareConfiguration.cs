using System.Collections.Generic;
using System.Linq;
using Renvarel.Siemens.Common.Export.Base;
using Renvarel.Siemens.Common.Plc;
using Renvarel.Siemens.Portal.Plc;

namespace Renvarel.Siemens.Common.Export
{
    /// <summary>
    /// Writes the Kepware tag import file (.csv): one tag for every entry that is not a struct,
    /// at its absolute S7 address in the block.
    /// </summary>
    public static class KepwareConfiguration
    {
        /// <summary>
        /// The S7 address area and the Kepware data type of each PLC data type.
        /// </summary>
        private static readonly Dictionary<DataType, (string Area, string KepwareType)> Types = new Dictionary<DataType, (string, string)>
        {
            { DataType.Bool, ("DBX", "Boolean") },
            { DataType.Byte, ("DBB", "Byte") },
            { DataType.Int, ("DBW", "Short") },
            { DataType.Word, ("DBW", "Word") },
            { DataType.DInt, ("DBD", "Long") },
            { DataType.DWord, ("DBD", "DWord") },
            { DataType.Real, ("DBD", "Float") }
        };

        public static void Create(IEnumerable<DataBlock> dataBlocks, string path, PortalPlc plc, IEnumerable<string> columnHeaders)
        {
            ExportFile.Write(path, "csv", () => ExportFile.WriteCsv(path, columnHeaders,
                from block in dataBlocks
                from tag in block.Tags()
                let type = Types[tag.Entry.DataType]
                let address = $"DB{block.Number}.{type.Area}{tag.BitOffset / 8}" + (tag.Entry.DataType == DataType.Bool ? $".{tag.BitOffset % 8}" : "")
                select new[] { tag.Path, address, type.KepwareType, "1", "R/W", "100", "", "", "", "", "", "", "", "", "", tag.Entry.Comment }));
        }
    }
}
