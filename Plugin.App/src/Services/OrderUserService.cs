/*
 * Stores the guest found for an order as JSON external data and checks for it later.
 */
using Clients.SailPlay.Models;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Services
{
    public class OrderUserService : IOrderUserService
    {
        /// <summary>
        /// The order's external data entry that holds the guest as JSON.
        /// </summary>
        public const string UserKey = "SailPlayUser";

        public void AddUser(IOrder order, UserData userData, CheckInType checkInType, IOperationService operationService)
        {
            // Only Id, Phone and the check-in type by name go into the JSON, as properties Id,
            // Phone and CheckInType, such as "CheckInType":"Toppen".
            var value = JsonConvert.SerializeObject(new { userData.Id, userData.Phone, CheckInType = checkInType.ToString() });
            operationService.AddOrderExternalData(order, UserKey, value);
        }

        public bool OrderHasClient(IOrder order, IOperationService operationService)
        {
            // Any stored value counts; its content is not parsed.
            return operationService.TryGetOrderExternalDataByKey(order, UserKey) != null;
        }
    }
}
