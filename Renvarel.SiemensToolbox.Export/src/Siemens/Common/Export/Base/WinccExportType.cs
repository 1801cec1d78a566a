/*
 * The kind of WinCC export asked for; Variable is its only member.
 */
namespace Renvarel.Siemens.Common.Export.Base
{
    public enum WinccExportType
    {
        Variable
    }
}
