using System.Collections.Generic;

namespace Renvarel.Siemens.Common.Plc
{
    /// <summary>
    /// A data block (DB): a struct of entries with a DB number.
    /// </summary>
    public class DataBlock : DataEntry
    {
        public DataBlock(string name, int number)
            : base(name, DataType.Struct)
        {
            Number = number;
        }

        public int Number { get; }

        /// <summary>
        /// Every entry that is not a struct, depth first, with its path from the block name
        /// ("Alarms.Motor1.Fault") and its bit offset in the S7 standard (not optimized) layout.
        /// </summary>
        public List<(string Path, DataEntry Entry, int BitOffset)> Tags()
        {
            var tags = new List<(string Path, DataEntry Entry, int BitOffset)>();
            var bitOffset = 0;
            AddTags(tags, this, Name, ref bitOffset);
            return tags;
        }

        private static void AddTags(List<(string Path, DataEntry Entry, int BitOffset)> tags, DataEntry parent, string parentPath, ref int bitOffset)
        {
            foreach (var entry in parent.Children)
            {
                var path = parentPath + "." + entry.Name;
                // Bools take consecutive bits, a Byte starts at the next whole byte and every
                // other type, a struct too, at the next even byte.
                if (entry.DataType == DataType.Byte)
                    bitOffset = RoundUp(bitOffset, 8);
                else if (entry.DataType != DataType.Bool)
                    bitOffset = RoundUp(bitOffset, 16);

                if (entry.DataType == DataType.Struct)
                {
                    AddTags(tags, entry, path, ref bitOffset);
                    // A struct ends padded to an even byte.
                    bitOffset = RoundUp(bitOffset, 16);
                    continue;
                }

                tags.Add((path, entry, bitOffset));
                bitOffset += BitSize(entry.DataType);
            }
        }

        private static int BitSize(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Bool:
                    return 1;
                case DataType.Byte:
                    return 8;
                case DataType.Int:
                case DataType.Word:
                    return 16;
                default:
                    return 32;
            }
        }

        private static int RoundUp(int bits, int multiple)
        {
            return (bits + multiple - 1) / multiple * multiple;
        }
    }
}
