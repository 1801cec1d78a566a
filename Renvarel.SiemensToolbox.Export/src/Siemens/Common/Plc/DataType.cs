/*
 * The types a data entry can have; a Struct entry holds children.
 */
namespace Renvarel.Siemens.Common.Plc
{
    public enum DataType
    {
        Bool,
        Byte,
        Int,
        Word,
        DInt,
        DWord,
        Real,
        Struct
    }
}
