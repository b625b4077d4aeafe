/*
 * Selects a fiscal data format version; Auto is zero, the enum default.
 */
namespace Fiscal
{
    public enum FfdVersion
    {
        Auto = 0,
        Ffd1_00 = 1,
        Ffd1_05 = 2,
        Ffd1_1 = 3,
        Ffd1_2 = 4
    }
}
