/*
 * Color themes by name; BlueGrey is zero, the default value.
 */
namespace Tordezo.LanriNex.Support
{
    public enum Theme
    {
        BlueGrey,
        Pink,
        DeepPurple,
        Indigo,
        Teal,
        DeepOrange,
        Brown,
        Blue
    }
}
