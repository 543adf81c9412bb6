/*
 * Defines the routable view models the plug-in navigates to. A shared base takes the route name,
 * host screen, order and host services once in its constructor and exposes them read-only. Each
 * subclass only fixes its route name and which of the optional view manager and error callback it
 * passes.
 */
using System;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.ViewModels
{
    // The screens the start screen routes to. Their views are beyond the shipped code: each view
    // model holds only what it is handed.

    public abstract class RoutedViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// viewManager and onError default to null, so screens built without them must not rely on
        /// them.
        /// </summary>
        protected RoutedViewModel(string urlPathSegment, IScreen screen, IOperationService operationService, IOrder order,
            IViewManager viewManager = null, Action<Exception> onError = null)
        {
            UrlPathSegment = urlPathSegment;
            HostScreen = screen;
            OperationService = operationService;
            Order = order;
            ViewManager = viewManager;
            OnError = onError;
        }

        /// <summary>
        /// A fixed name per class; the example program prints it to tell which screen is current.
        /// </summary>
        public string UrlPathSegment { get; }
        /// <summary>
        /// The IScreen whose router this view model was pushed onto.
        /// </summary>
        public IScreen HostScreen { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
        public IViewManager ViewManager { get; }
        public Action<Exception> OnError { get; }
    }

    public class LoyaltyViewModel : RoutedViewModel
    {
        public LoyaltyViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
            : base("LoyaltyView", screen, operationService, order, viewManager) { }
    }

    public class GuestCheckinViewModel : RoutedViewModel
    {
        public GuestCheckinViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
            : base("GuestCheckinView", screen, operationService, order, viewManager, onError) { }
    }

    public class RegistrationDialogViewModel : RoutedViewModel
    {
        public RegistrationDialogViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
            : base("RegistrationDialogView", screen, operationService, order, viewManager, onError) { }
    }

    public class NewCardDialogViewModel : RoutedViewModel
    {
        public NewCardDialogViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
            : base("NewCardDialogView", screen, operationService, order, viewManager, onError) { }
    }

    public class AnonymousPromocodeViewModel : RoutedViewModel
    {
        /// <summary>
        /// No error callback is passed, so OnError stays null.
        /// </summary>
        public AnonymousPromocodeViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
            : base("AnonymousPromocodeView", screen, operationService, order, viewManager) { }
    }

    public class CertificateViewModel : RoutedViewModel
    {
        /// <summary>
        /// Passes neither a view manager nor an error callback, so both stay null.
        /// </summary>
        public CertificateViewModel(IScreen screen, IOperationService operationService, IOrder order)
            : base("CertificateView", screen, operationService, order) { }
    }
}
