using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renvarel.IO;
using Renvarel.Siemens.Common.Base;

namespace Renvarel.Siemens.Common.Export.Base
{
    /// <summary>
    /// What the export configurations share: the path check, the error they raise and CSV writing.
    /// </summary>
    internal static class ExportFile
    {
        /// <summary>
        /// Checks the path and extension, then runs write; a bad path or a failure while writing
        /// becomes a SiemensException whose inner exception is the cause.
        /// </summary>
        internal static void Write(string path, string extension, Action write)
        {
            try
            {
                if (!FileHelpers.IsValidFilePath(path, extension))
                    throw new ArgumentException($"'{path}' is not a valid .{extension} file path");
                write();
            }
            catch (Exception e)
            {
                throw new SiemensException($"Export to '{path}' failed: {e.Message}", e);
            }
        }

        internal static void WriteCsv(string path, IEnumerable<string> header, IEnumerable<IEnumerable<string>> rows)
        {
            File.WriteAllLines(path, new[] { header }.Concat(rows).Select(row => string.Join(",", row.Select(Quote))));
        }

        /// <summary>
        /// A field that holds a comma or a quote is quoted, its quotes doubled.
        /// </summary>
        private static string Quote(string field)
        {
            field = field ?? "";
            if (field.IndexOfAny(new[] { ',', '"' }) < 0)
                return field;
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
