using System.Collections.Generic;

namespace Renvarel.Siemens.Common.Plc
{
    /// <summary>
    /// An entry of a data block; a Struct holds its entries in Children.
    /// </summary>
    public class DataEntry
    {
        public DataEntry(string name, DataType dataType, string comment = null)
        {
            Name = name;
            DataType = dataType;
            Comment = comment;
        }

        public string Name { get; }

        public DataType DataType { get; }

        public string Comment { get; }

        public IList<DataEntry> Children { get; } = new List<DataEntry>();
    }
}
