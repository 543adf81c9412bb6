/*
 * Checks a promo code with the loyalty service and stores a code on an order.
 */
using Plugin.App.Enums;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface IOrderPromocodeService
    {
        PromocodeStatus CheckPromocode(string code);
        void AddPromocode(IOrder order, string code);
    }
}
