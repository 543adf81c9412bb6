/*
 * Result of a promo code check: usable, unknown, inactive, or request failed.
 */
namespace Plugin.App.Enums
{
    public enum PromocodeStatus
    {
        Ok,
        NotFound,
        NotAvailable,
        Error
    }
}
