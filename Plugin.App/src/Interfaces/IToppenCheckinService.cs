/*
 * Handles a value carrying a guest's phone after a configured prefix; false means nothing was
 * done.
 */
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IToppenCheckinService
    {
        bool TryHandleAndNavigate(string value, IOrder order, IViewManager viewManager, IOperationService operationService, IScreen screen);
    }
}
