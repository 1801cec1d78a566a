using System.Collections.Generic;

namespace Renvarel.IO
{
    /// <summary>
    /// Settings specific to parsing delimited files.
    /// </summary>
    public sealed class DelimitedFileSettings
    {
        /// <summary>
        /// Alternate column names in no particular order; if this is left null - the parser will default to using the header row itself for mapping.
        /// </summary>
        public IEnumerable<string> AlternateHeaders { get; set; }

        /// <summary>
        /// Row number where header information resides. By default, this will search the first data entry for header locations unless this row index supersedes it.
        /// </summary>
        public int AlternateHeaderRow { get; set; } = -1;

        /// <summary>
        /// Line number to start data parsing.
        /// </summary>
        public int DataStartRow { get; set; }

        /// <summary>
        /// Whether to skip over a row that has a different number of columns than expected instead of parsing it anyway.
        /// </summary>
        public bool IgnoreRowsWithInvalidLength { get; set; }
        /// <summary>
        /// Whether to throw an exception if a column is blank for a specified row such as numeric conversion for an empty string.
        /// deafults to false to allow for popualting with default types as necessary.
        /// </summary>
        public bool ThrowErrorOnEmptyColumn { get; set; }
    }
}
