/*
 * Builds each screen's view model from the arguments and pushes it onto the given screen's router.
 * It holds no state, so the one shared instance from the container serves every window.
 */
using System;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Services
{
    /// <summary>
    /// Each call pushes its view model on the screen's router.
    /// </summary>
    public class ViewService : IViewService
    {
        public void NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            // A new view model each time, so nothing carries over from an earlier visit to the
            // same screen.
            Navigate(screen, new LoyaltyViewModel(screen, viewManager, operationService, order));
        }

        public void NavigateToGuestCheckin(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            Navigate(screen, new GuestCheckinViewModel(screen, viewManager, operationService, order, onError));
        }

        public void NavigateToRegistrationDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            Navigate(screen, new RegistrationDialogViewModel(screen, viewManager, operationService, order, onError));
        }

        public void NavigateToNewCardDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            Navigate(screen, new NewCardDialogViewModel(screen, viewManager, operationService, order, onError));
        }

        public void NavigateToAnonymousPromocode(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            Navigate(screen, new AnonymousPromocodeViewModel(screen, viewManager, operationService, order));
        }

        public void NavigateToCertificate(IScreen screen, IOperationService operationService, IOrder order)
        {
            Navigate(screen, new CertificateViewModel(screen, operationService, order));
        }

        private static void Navigate(IScreen screen, IRoutableViewModel viewModel)
        {
            // Execute returns a cold observable; without Subscribe the navigation would not
            // happen.
            screen.Router.Navigate.Execute(viewModel).Subscribe();
        }
    }
}
