/*
 * Four values numbered 0 to 3 in declaration order.
 */
namespace RalvaVio.Automation.Library.HxDriverLib
{
    public enum Enum16Hex
    {
        None,
        Blank,
        OX,
        Ox,

    }
}
