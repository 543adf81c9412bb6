/*
 * Pushes the plug-in's screens onto an IScreen router, each with the order and host services it
 * needs. Only the guest check-in, registration and new card screens take an error callback, and
 * the certificate screen needs no view manager. The check-in services call NavigateToLoyalty once
 * a guest is recorded on the order.
 */
using System;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IViewService
    {
        void NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);
        void NavigateToGuestCheckin(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        void NavigateToRegistrationDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        void NavigateToNewCardDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);
        void NavigateToAnonymousPromocode(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);
        void NavigateToCertificate(IScreen screen, IOperationService operationService, IOrder order);
    }
}
