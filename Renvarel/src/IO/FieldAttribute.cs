using System;

namespace Renvarel.IO
{
    #region Support Classes

    /// <summary>
    /// Attribute for parsing delimited files through <see cref="DelimitedFileParser"/>. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FieldAttribute : Attribute
    {
        /// <summary>
        /// Optional value of column number to ignore headers and map directly to a column index in a row.
        /// </summary>
        public int ColumnNumber { get; set; } = -1;

        /// <summary>
        /// Name of the header or column that this property corresponds to
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// When reading a delimited text file with multiple headers sharing the same name, this number allows the ability to differentiate between
        /// how many duplicates occur first, second, third, and so on.
        /// </summary>
        public int DuplicateOrder { get; set; }

        /// <summary>
        /// Pattern to reduce the complexity of reading a value using the column/header supplied that uses a regex pattern for extracting data.
        /// Ex: if an Id column was something generic and not straight up integer based, such as '100073HF', the underlying datatype specified
        /// as a number would fail. This will use Regex to grab only the matching values within an otherwise delimitable file column.
        /// </summary>
        public string Pattern { get; set; }

        /// <see cref="DelimitedFileParser"/>
        public FieldAttribute() { }

        /// <see cref="DelimitedFileParser"/>
        public FieldAttribute(string name, int duplicateOrder = 0)
        {
            // Name must match a header cell exactly. Leaving it null falls back to the property
            // name.
            Name = name;
            DuplicateOrder = duplicateOrder;
        }

        /// <see cref="DelimitedFileParser"/>
        public FieldAttribute(int columnNumber)
        {
            // A value of 0 or more maps by position, whatever the headers say. The default of -1
            // leaves mapping to names only. The property is still registered by name as well.
            ColumnNumber = columnNumber;
        }
    }

    #endregion Support Classes
}
