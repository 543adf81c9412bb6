// Stand-in for the plug-in SDK (Plugin.Sdk): the members the plug-in calls, doing their work in
// memory. AppRouterScreen opens no WPF window; it only keeps the router and an open flag.
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using ReactiveUI;
using Resto.Front.Api.UI;
using Serilog;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace Plugin.Sdk.Extensions
{
    public static class Extensions
    {
        public static TimeSpan Milliseconds(this int value) => TimeSpan.FromMilliseconds(value);

        /// <summary>
        /// Marks the events of the returned logger so that error reporting leaves them out.
        /// </summary>
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("SkipSentry", true);

        /// <summary>
        /// Skips the message once the owner's disposables are disposed, and logs a failure
        /// instead of throwing it.
        /// </summary>
        public static void SafeChangeProgressBarMessage(this IViewManager viewManager, string message, CompositeDisposable disposables, ILogger logger)
        {
            if (disposables.IsDisposed) return;
            try
            {
                viewManager.ChangeProgressBarMessage(message);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }
        }
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Reads T from a JSON file, then looks at the file four times a second and publishes each
    /// new version through Changed. A missing or unreadable file fails the constructor.
    /// </summary>
    public class RemoteConfigurationService<T> : IDisposable where T : class
    {
        private readonly string _path;
        private readonly Subject<T> _changed = new Subject<T>();
        private readonly IDisposable _polling;
        private string _text;
        private T _current;

        public RemoteConfigurationService(string path)
        {
            _path = path;
            Load();
            _polling = Observable.Interval(TimeSpan.FromMilliseconds(250)).Subscribe(_ =>
            {
                try
                {
                    Load();
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    // A file caught while it is being rewritten is read again on the next look.
                }
            });
        }

        public IObservable<T> Changed => _changed;

        public T Get() => _current;

        private void Load()
        {
            var text = File.ReadAllText(_path);
            if (text == _text) return;
            var value = JsonConvert.DeserializeObject<T>(text) ?? throw new JsonException("Empty settings file " + _path);
            _text = text;
            _current = value;
            _changed.OnNext(value);
        }

        public void Dispose() => _polling.Dispose();
    }

    /// <summary>
    /// The host's scanner events, handed on to whoever listens to BarcodeScanned.
    /// </summary>
    public class DialogNotifyService : Wpf.Interfaces.IDialogNotifyService
    {
        private readonly Subject<string> _barcodeScanned = new Subject<string>();

        public IObservable<string> BarcodeScanned => _barcodeScanned;

        public void NotifyBarcodeScanned(string value) => _barcodeScanned.OnNext(value);
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogNotifyService
    {
        IObservable<string> BarcodeScanned { get; }
    }
}

namespace Plugin.Sdk.Wpf.Controls
{
    public class AppRouterScreen : IScreen
    {
        public RoutingState Router { get; } = new RoutingState();
        public AppRouterWindow View { get; } = new AppRouterWindow();
    }

    public class AppRouterWindow
    {
        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;
        public bool IsOpen { get; private set; }
        public void Show() => IsOpen = true;
        public void Close() => IsOpen = false;
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    public enum StatusPanelState
    {
        Info,
        Success
    }
}
