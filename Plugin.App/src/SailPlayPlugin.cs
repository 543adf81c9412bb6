/*
 * Sets up the plug-in for one host session with an Autofac container. It holds the logger, the
 * host's operation service, the remote config and every service under Plugin.App.Services, each
 * created once. ShowActionChoice opens a window whose first screen gets the container to resolve
 * those services, and OnBarcodeScanned forwards scans through the shared DialogNotifyService.
 * Disposing the plug-in disposes the container and the objects it owns.
 */
using System;
using Autofac;
using Plugin.App.Models.Configs;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App
{
    /// <summary>
    /// The class the host creates: it builds the container that the loyalty screen resolves its
    /// services from, opens the screen and hands the host's scans on to it.
    /// </summary>
    public class SailPlayPlugin : IDisposable
    {
        private readonly IContainer _container;

        public SailPlayPlugin(IOperationService operationService, string configPath)
        {
            var builder = new ContainerBuilder();
            // ExternallyOwned keeps Dispose of the container from disposing the global logger and
            // the host's service.
            builder.RegisterInstance(Log.Logger).As<ILogger>().ExternallyOwned();
            builder.RegisterInstance(operationService).As<IOperationService>().ExternallyOwned();
            builder.RegisterInstance(new RemoteConfigurationService<SailPlayPluginConfig>(configPath));
            // Registered as itself and as its interface with one instance, so OnBarcodeScanned and
            // screens that resolve IDialogNotifyService share one object.
            builder.RegisterType<DialogNotifyService>().AsSelf().As<IDialogNotifyService>().SingleInstance();
            // These services are resolved only by the interfaces they implement, not by class.
            builder.RegisterAssemblyTypes(typeof(SailPlayPlugin).Assembly)
                .InNamespace("Plugin.App.Services")
                .AsImplementedInterfaces()
                .SingleInstance();
            _container = builder.Build();
        }

        public AppRouterScreen ShowActionChoice(IOrder order, IViewManager viewManager, Action<Exception> onError)
        {
            var screen = new AppRouterScreen();
            var viewModel = new ActionChoiceViewModel(
                _container, _container.Resolve<IOperationService>(), viewManager, order, onError, screen);
            // Navigate is a ReactiveUI command whose Execute does nothing until subscribed.
            screen.Router.Navigate.Execute(viewModel).Subscribe();
            screen.View.Show();
            return screen;
        }

        public void OnBarcodeScanned(string value)
        {
            _container.Resolve<DialogNotifyService>().NotifyBarcodeScanned(value);
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
