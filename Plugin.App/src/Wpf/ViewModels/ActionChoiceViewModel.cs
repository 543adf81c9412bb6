/*
 * Drives the loyalty action-choice screen for one order. Its commands open the check-in,
 * registration, new-card, anonymous-promocode and certificate views through the view service, or
 * close the window. While an ActionChoiceViewModel is the router's current view, barcode scans
 * reach OnScan. OnScan tries the check-in services, then a card or phone lookup and a promocode
 * check, and either attaches the guest and moves to the loyalty view or reports the outcome in
 * StatusMessage and PanelState. Remote config changes update the shared _config field and the two
 * enablement flags, and Dispose, which ToPay and Close call after closing the view, releases the
 * subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Clients.SailPlay.Models;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Implements IRoutableViewModel so the screen's router can host it; HostScreen's router serves
    /// both for navigation and for detecting when this view is current.
    /// </summary>
    public class ActionChoiceViewModel : ReactiveObject, IRoutableViewModel, Splat.IEnableLogger, IDisposable
    {
        private readonly IViewService _viewService;
        private readonly IOrderUserService _orderUserService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderPromocodeService _promocodeService;
        private readonly IOperationService _operationService;
        private readonly IViewManager _viewManager;
        private readonly IOrder _order;
        /// <summary>
        /// Handed on to the navigated dialogs; Close passes an OperationCanceledException to it
        /// before shutting the window.
        /// </summary>
        private readonly Action<Exception> _onError;
        private readonly IValidateService _validateService;
        private readonly IDialogNotifyService _notifyService;
        private readonly IToppenCheckinService _toppenCheckinService;
        private readonly IQuickCheckinService _quickCheckinService;
        private readonly ILogger _logger;
        /// <summary>
        /// Collects the config, router and command-error subscriptions so Dispose releases them
        /// together; the progress-bar reset in OnScan also receives it.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        private const string DefaultStatusMessage = "Выберите действие для использования возможностей программы лояльности";
        /// <summary>
        /// The {0} placeholder is filled with the scanned value by string.Format when neither a
        /// guest nor a known promocode status matched.
        /// </summary>
        private const string ErrorStatusMessage = "Гость с номером {0} не найден";

        /// <summary>
        /// Not readonly: each applied config change replaces it, and UseScanRule reads it at scan
        /// time, so a scan uses whatever config was last applied.
        /// </summary>
        private SailPlayPluginConfig _config;
        /// <summary>
        /// Kept apart from _disposables because it is replaced each time the router shows an
        /// ActionChoiceViewModel and dropped when another view becomes current.
        /// </summary>
        private IDisposable _subscriptionToScan;

        public ActionChoiceViewModel(
            ILifetimeScope scope,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            Action<Exception> onError,
            IScreen screen)
        {
            _disposables = new CompositeDisposable();
            // Set during construction so the view first shows the default prompt.
            StatusMessage = DefaultStatusMessage;

            _logger = scope.Resolve<ILogger>();
            _viewService = scope.Resolve<IViewService>();
            _orderUserService = scope.Resolve<IOrderUserService>();
            _promocodeService = scope.Resolve<IOrderPromocodeService>();
            _operationService = operationService;
            _viewManager = viewManager;
            _sailPlayUserService = scope.Resolve<ISailPlayUserService>();
            _validateService = scope.Resolve<IValidateService>();
            _order = order;
            _onError = onError;
            _notifyService = scope.Resolve<IDialogNotifyService>();
            _toppenCheckinService = scope.Resolve<IToppenCheckinService>();
            _quickCheckinService = scope.Resolve<IQuickCheckinService>();
            HostScreen = screen;

            // The first config is read synchronously so the flags below are valid before any
            // Changed notification arrives.
            var configService = scope.Resolve<RemoteConfigurationService<SailPlayPluginConfig>>();
            _config = configService.Get();

            GuestCheckinCommand = ReactiveCommand.CreateFromObservable(GuestCheckinObservable);
            GuestRegistrationCommand = ReactiveCommand.CreateFromObservable(GuestRegistrationObservable);
            IssueGuestCardCommand = ReactiveCommand.CreateFromObservable(IssueGuestCardObservable);
            AnonymousPromoCodeCommand = ReactiveCommand.CreateFromObservable(AnonymousPromoCodeObservable);
            ToPayCommand = ReactiveCommand.CreateFromObservable(ToPayObservable);
            CloseCommand = ReactiveCommand.CreateFromObservable(CloseObservable);
            // Unlike the other commands, this one navigates directly inside the command instead of
            // going through a task and Dispatcher.Invoke.
            CertificateCommand = ReactiveCommand.Create(() =>
                _viewService.NavigateToCertificate(HostScreen, _operationService, _order));

            // The `== true` comparison turns a null CertificatesConfig into false; the flag is
            // also false once the order has a client. For example, configured certificates and no
            // client give true, and a missing certificates section gives false.
            CanAddAnonymousCertificate = _config.CertificatesConfig?.IsConfigured() == true &&
                                         !_orderUserService.OrderHasClient(_order, _operationService);
            RegistrationEnabled = _config.RegistrationEnabled;

            // Throttle passes on a config only after 500 ms without a newer one, so a burst of
            // changes is applied once. ObserveOn moves the update to the UI thread because the
            // flags are bound reactive properties.
            configService.Changed
                .WhereNotNull()
                .Throttle(500.Milliseconds())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(conf =>
                {
                    _config = conf;
                    RegistrationEnabled = conf.RegistrationEnabled;
                    // The client check is rerun because a guest may have been attached to the
                    // order since construction.
                    CanAddAnonymousCertificate = conf.CertificatesConfig?.IsConfigured() == true &&
                        !_orderUserService.OrderHasClient(_order, _operationService);
                })
                .DisposeWith(_disposables);

            // Ties scan handling to navigation: a scan subscription exists only while an
            // ActionChoiceViewModel is the current view.
            HostScreen.Router.CurrentViewModel.WhereNotNull()
                .Subscribe(route =>
                {
                    // This is a type test, not an identity test; OnScan rechecks that the current
                    // view model is this instance.
                    if (route is ActionChoiceViewModel)
                    {
                        // Disposing first keeps at most one scan subscription, so returning to
                        // this view does not handle each scan twice.
                        _subscriptionToScan?.Dispose();
                        // Null or empty scans are dropped; the rest pass through UseScanRule with
                        // the config current at scan time before reaching OnScan.
                        _subscriptionToScan = _notifyService.BarcodeScanned
                            .Where(q => !string.IsNullOrEmpty(q))
                            .Subscribe(s => OnScan(s.UseScanRule(_config)));
                    }
                    else
                    {
                        _subscriptionToScan?.Dispose();
                    }
                })
                .DisposeWith(_disposables);

            // Subscribing to ThrownExceptions makes ReactiveUI hand command failures to this
            // logger rather than to RxApp.DefaultExceptionHandler.
            CertificateCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
            GuestCheckinCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
            GuestRegistrationCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
            IssueGuestCardCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
            AnonymousPromoCodeCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
            ToPayCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
            CloseCommand.ThrownExceptions
                .Subscribe(CommandThrownExceptionsHandler)
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Shared by all seven commands; the exception's message is passed as the Serilog message
        /// template.
        /// </summary>
        private void CommandThrownExceptionsHandler(Exception ex)
        {
            _logger?.Error(ex, ex.Message);
        }

        /// <summary>
        /// Null when HostScreen is not an AppRouterScreen; each Dispatcher?.Invoke then skips its
        /// work entirely, including the Dispose in ToPay and Close.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        public string UrlPathSegment => "ActionChoiceView";

        public IScreen HostScreen { get; }

        /// <summary>
        /// Fody's [Reactive] weaves change notification into these auto-properties, so the bound
        /// view updates when OnScan or the config handler sets them.
        /// </summary>
        [Reactive]
        public string StatusMessage { get; set; }

        [Reactive]
        public StatusPanelState PanelState { get; set; }

        [Reactive]
        public bool RegistrationEnabled { get; set; }

        [Reactive]
        public bool CanAddAnonymousCertificate { get; set; }

        public ReactiveCommand<Unit, Unit> CertificateCommand { get; }
        public ReactiveCommand<Unit, Unit> GuestCheckinCommand { get; }
        public ReactiveCommand<Unit, Unit> GuestRegistrationCommand { get; }
        public ReactiveCommand<Unit, Unit> IssueGuestCardCommand { get; }
        public ReactiveCommand<Unit, Unit> AnonymousPromoCodeCommand { get; }
        public ReactiveCommand<Unit, Unit> ToPayCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        private void OnScan(string scanValue)
        {
            // Ignores scans that arrive while another view model is current, including another
            // ActionChoiceViewModel instance that the router callback would also have subscribed.
            if (HostScreen.Router.GetCurrentViewModel() != this) return;
            try
            {
                // The scan work runs synchronously on the window's dispatcher. The inner try
                // handles errors from that work, so the outer catch mainly sees failures of the
                // Invoke itself.
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        // Check-in handlers go first; when one handles the code and navigates, the
                        // rest is skipped, but finally still resets the progress message.
                        if (_toppenCheckinService.TryHandleAndNavigate(
                                scanValue, _order, _viewManager, _operationService, HostScreen))
                        {
                            return;
                        }

                        if (_quickCheckinService.TryHandleAndNavigate(
                                scanValue, _order, _viewManager, _operationService, HostScreen))
                        {
                            return;
                        }

                        // A value that passes quick-checkin validation but was not handled above
                        // ends here with no status change.
                        if (_validateService.QuickCheckin(scanValue)) return;

                        UserData userData = null;
                        var checkInType = CheckInType.Unknown;
                        // Card lookup runs first. For example, a value valid as both card and
                        // phone whose card lookup returns Failed falls through to the phone
                        // lookup, and checkInType becomes Phone.
                        if (_validateService.Card(scanValue))
                        {
                            _viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");
                            userData = _sailPlayUserService.GetUserData(scanValue);
                            checkInType = CheckInType.Card;
                        }

                        // Runs when no card lookup happened or it failed, and only for
                        // phone-shaped values; its result replaces the card result.
                        if ((userData == null || userData.Status.Equals(Clients.SailPlay.Enums.ResponceStatus.Failed))
                            && _validateService.Phone(scanValue))
                        {
                            _viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер телефона.");
                            userData = _sailPlayUserService.GetUserDataByPhone(scanValue);
                            checkInType = CheckInType.Phone;
                        }

                        // Every scan that reaches here is checked as a promocode, even one that
                        // finds a guest; the status is only used when no guest came back with
                        // status Ok.
                        var promoStatus = _promocodeService.CheckPromocode(scanValue);
                        if (userData != null && userData.Status.Equals(Clients.SailPlay.Enums.ResponceStatus.Ok))
                        {
                            try
                            {
                                // If adding the guest throws a RemotingException, navigation is
                                // skipped; other exceptions fall to the catch around the whole
                                // scan.
                                _orderUserService.AddUser(_order, userData, checkInType, _operationService);
                            }
                            catch (System.Runtime.Remoting.RemotingException remotingException)
                            {
                                _logger.WithoutSentry().Error(remotingException, "Не удалось добавить клиента к заказу: {ErMsg}", remotingException.Message);
                                return;
                            }

                            try
                            {
                                // A navigation failure is logged, and the guest already attached
                                // to the order stays attached.
                                _viewService.NavigateToLoyalty(HostScreen, _viewManager, _operationService, _order);
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, e.Message);
                            }
                        }
                        else if (promoStatus.Equals(PromocodeStatus.Ok))
                        {
                            _promocodeService.AddPromocode(_order, scanValue);
                            // The code already runs on the dispatcher thread, so this Invoke
                            // executes inline. StatusMessage therefore holds the new text when the
                            // next line copies it to the operation service.
                            Dispatcher?.Invoke(() =>
                            {
                                StatusMessage = $"Промокод {scanValue} был добавлен.";
                                PanelState = StatusPanelState.Success;
                            });
                            _operationService.AddWarningMessage(StatusMessage);
                        }
                        else if (promoStatus.Equals(PromocodeStatus.NotFound))
                        {
                            StatusMessage = $"Промокод {scanValue} не был найден.";
                            PanelState = StatusPanelState.Info;
                        }
                        else if (promoStatus.Equals(PromocodeStatus.NotAvailable))
                        {
                            StatusMessage = $"Промокод {scanValue} не доступен.";
                            PanelState = StatusPanelState.Info;
                        }
                        else
                        {
                            // Reached when no guest was found and the promocode status matched
                            // none of the three cases above; only this branch also sends an error
                            // message to the operation service.
                            PanelState = StatusPanelState.Info;
                            StatusMessage = string.Format(ErrorStatusMessage, scanValue);
                            _operationService.AddErrorMessage(StatusMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }
                    finally
                    {
                        // never leave the global overlay stuck after a scan attempt
                        _viewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Navigation errors are caught and logged here, so they do not reach the command's
        /// ThrownExceptions.
        /// </summary>
        private void GuestCheckin()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                    _viewService.NavigateToGuestCheckin(HostScreen, _viewManager, _operationService, _order, _onError));
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Task.Factory.StartNew runs GuestCheckin on a pool thread, which blocks on
        /// Dispatcher.Invoke until navigation finishes; the scheduler argument delivers the
        /// command's completion on the UI thread. The other task-based commands follow the same
        /// pattern.
        /// </summary>
        private IObservable<Unit> GuestCheckinObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(GuestCheckin),
                RxApp.MainThreadScheduler);
        }

        private void GuestRegistration()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                    _viewService.NavigateToRegistrationDialog(HostScreen, _viewManager, _operationService, _order, _onError));
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> GuestRegistrationObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(GuestRegistration),
                RxApp.MainThreadScheduler);
        }

        private void IssueGuestCard()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                    _viewService.NavigateToNewCardDialog(HostScreen, _viewManager, _operationService, _order, _onError));
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> IssueGuestCardObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(IssueGuestCard),
                RxApp.MainThreadScheduler);
        }

        private void AnonymousPromoCode()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                    _viewService.NavigateToAnonymousPromocode(HostScreen, _viewManager, _operationService, _order));
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> AnonymousPromoCodeObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(AnonymousPromoCode),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Closes the window without calling _onError, unlike Close; finally disposes even if
        /// View.Close throws.
        /// </summary>
        private void ToPay()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        if (!(HostScreen is AppRouterScreen screen)) return;
                        screen.View.Close();
                    }
                    finally
                    {
                        // Releases the scan, config and command subscriptions once the window has
                        // been closed.
                        Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> ToPayObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(ToPay),
                RxApp.MainThreadScheduler);
        }

        private void Close()
        {
            try
            {
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        // Cancellation is reported first. If the callback throws, the window stays
                        // open, finally still disposes, and the outer catch logs the exception
                        // rethrown by Invoke.
                        _onError.Invoke(new OperationCanceledException());
                        if (!(HostScreen is AppRouterScreen screen)) return;
                        screen.View.Close();
                    }
                    finally
                    {
                        Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Same task-then-dispatcher pattern as GuestCheckinObservable; after it completes, this
        /// view model has been disposed.
        /// </summary>
        private IObservable<Unit> CloseObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(Close),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// This releases the config and router subscriptions, the command error handlers and the
        /// current scan subscription. CompositeDisposable ignores repeated Dispose calls.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
            _subscriptionToScan?.Dispose();
        }
    }
}
