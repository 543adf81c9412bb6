using System;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.ViewModels
{
    // The screens the start screen routes to. Their views are beyond the shipped code: each view
    // model holds only what it is handed.

    public class LoyaltyViewModel : ReactiveObject, IRoutableViewModel
    {
        public LoyaltyViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            OperationService = operationService;
            Order = order;
        }

        public string UrlPathSegment => "LoyaltyView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
    }

    public class GuestCheckinViewModel : ReactiveObject, IRoutableViewModel
    {
        public GuestCheckinViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            OperationService = operationService;
            Order = order;
            OnError = onError;
        }

        public string UrlPathSegment => "GuestCheckinView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
        public Action<Exception> OnError { get; }
    }

    public class RegistrationDialogViewModel : ReactiveObject, IRoutableViewModel
    {
        public RegistrationDialogViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            OperationService = operationService;
            Order = order;
            OnError = onError;
        }

        public string UrlPathSegment => "RegistrationDialogView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
        public Action<Exception> OnError { get; }
    }

    public class NewCardDialogViewModel : ReactiveObject, IRoutableViewModel
    {
        public NewCardDialogViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            OperationService = operationService;
            Order = order;
            OnError = onError;
        }

        public string UrlPathSegment => "NewCardDialogView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
        public Action<Exception> OnError { get; }
    }

    public class AnonymousPromocodeViewModel : ReactiveObject, IRoutableViewModel
    {
        public AnonymousPromocodeViewModel(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            OperationService = operationService;
            Order = order;
        }

        public string UrlPathSegment => "AnonymousPromocodeView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
    }

    public class CertificateViewModel : ReactiveObject, IRoutableViewModel
    {
        public CertificateViewModel(IScreen screen, IOperationService operationService, IOrder order)
        {
            HostScreen = screen;
            OperationService = operationService;
            Order = order;
        }

        public string UrlPathSegment => "CertificateView";
        public IScreen HostScreen { get; }
        public IOperationService OperationService { get; }
        public IOrder Order { get; }
    }
}
