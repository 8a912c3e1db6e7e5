/*
 * An enum of four named values with fixed integer codes 0 to 3.
 */
namespace LordeTia
{
    public enum JmType
    {
        dsbc = 0,
        sxbc = 1,
        dscb = 2,
        sxcb = 3,
    }
}
