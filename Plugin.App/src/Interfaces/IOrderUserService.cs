/*
 * Records a looked-up guest on an order and tells whether one is recorded, through the host's
 * operation service passed in each call.
 */
using Clients.SailPlay.Models;
using Plugin.App.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface IOrderUserService
    {
        void AddUser(IOrder order, UserData userData, CheckInType checkInType, IOperationService operationService);
        bool OrderHasClient(IOrder order, IOperationService operationService);
    }
}
