/*
 * The TIA Portal versions a WinCC export accepts; V15 is the only one.
 */
namespace Renvarel.Siemens.Portal
{
    public enum TiaPortalVersion
    {
        V15
    }
}
