/*
 * How an order's guest was identified; stored on the order by name.
 */
namespace Plugin.App.Enums
{
    public enum CheckInType
    {
        Unknown,
        Card,
        Phone,
        Toppen,
        QuickCheckin
    }
}
