/*
 * Drives the plugin's screens: opening the action-choice screen from the settings, moving to the
 * certificate screen, and seeing settings rewritten while a screen is open. It also checks the
 * view service's navigation order and the two check-in services. Each plugin is disposed by its
 * using block, so a later plugin in the same test starts from freshly written settings.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Clients.SailPlay.Models;
using Newtonsoft.Json.Linq;
using Plugin.App;
using Plugin.App.Enums;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Controls;
using ReactiveUI;
using Serilog;
using Xunit;

namespace Tests
{
    public class SailPlayPluginTests : ServerTest
    {
        private ActionChoiceViewModel Show(SailPlayPlugin plugin, out AppRouterScreen screen)
        {
            // Opens the action-choice screen with a callback that does nothing. The test fails
            // unless that screen's model is current on the router.
            screen = plugin.ShowActionChoice(Order, Host, e => { });
            return Assert.IsType<ActionChoiceViewModel>(screen.Router.GetCurrentViewModel());
        }

        [Fact]
        public void ShowActionChoiceOpensTheScreenFromTheSettings()
        {
            using (var plugin = new SailPlayPlugin(Host, SettingsPath))
            {
                var actionChoice = Show(plugin, out var screen);
                Assert.True(screen.View.IsOpen);
                Assert.True(actionChoice.RegistrationEnabled);
                Assert.True(actionChoice.CanAddAnonymousCertificate);

                new OrderUserService().AddUser(Order, new UserData(), CheckInType.Card, Host);
                // Once a guest is attached to the order, a newly shown screen no longer offers an
                // anonymous certificate.
                Assert.False(Show(plugin, out _).CanAddAnonymousCertificate);
            }

            // A blank certificates secret also removes that option. The first plugin is already
            // disposed, so the next one reads the rewritten file from the start.
            WriteSettings(settings => settings["CertificatesConfig"]["ClientSecret"] = "");
            using (var plugin = new SailPlayPlugin(Host, SettingsPath))
            {
                Assert.False(Show(plugin, out _).CanAddAnonymousCertificate);
            }
        }

        [Fact]
        public void CertificateCommandOpensTheCertificateScreen()
        {
            using (var plugin = new SailPlayPlugin(Host, SettingsPath))
            {
                // A ReactiveUI command's Execute observable does nothing until it is subscribed,
                // so Subscribe is what runs the navigation.
                Show(plugin, out var screen).CertificateCommand.Execute().Subscribe();
                Assert.IsType<CertificateViewModel>(screen.Router.GetCurrentViewModel());
            }
        }

        [Fact]
        public void RewrittenSettingsReachTheOpenScreen()
        {
            using (var plugin = new SailPlayPlugin(Host, SettingsPath))
            {
                var actionChoice = Show(plugin, out _);
                WriteSettings(settings => settings["RegistrationEnabled"] = false);
                var watch = Stopwatch.StartNew();
                while (actionChoice.RegistrationEnabled && watch.Elapsed < TimeSpan.FromSeconds(5)) Thread.Sleep(50);
                Assert.False(actionChoice.RegistrationEnabled);
            }
        }

        [Fact]
        public void ViewServicePushesEachScreen()
        {
            var screen = new AppRouterScreen();
            var views = new ViewService();
            views.NavigateToLoyalty(screen, Host, Host, Order);
            views.NavigateToGuestCheckin(screen, Host, Host, Order, e => { });
            views.NavigateToRegistrationDialog(screen, Host, Host, Order, e => { });
            views.NavigateToNewCardDialog(screen, Host, Host, Order, e => { });
            views.NavigateToAnonymousPromocode(screen, Host, Host, Order);
            views.NavigateToCertificate(screen, Host, Order);
            // Each call pushes onto the navigation stack instead of replacing the top entry, so
            // all six views remain in call order.
            Assert.Equal(
                new[] { "LoyaltyView", "GuestCheckinView", "RegistrationDialogView", "NewCardDialogView", "AnonymousPromocodeView", "CertificateView" },
                screen.Router.NavigationStack.Select(v => v.UrlPathSegment));
        }

        [Fact]
        public void CheckinsAddAKnownGuestAndOpenLoyalty()
        {
            var users = new SailPlayUserService(ConfigService, Log.Logger);
            var orderUsers = new OrderUserService();
            var toppen = new ToppenCheckinService(ConfigService, users, orderUsers, new ViewService());
            var quick = new QuickCheckinService(ConfigService, new ValidateService(ConfigService), users, orderUsers, new ViewService());
            var screen = new AppRouterScreen();

            // For an unknown phone or card, both services decline: no guest is added and nothing
            // is pushed.
            Assert.False(toppen.TryHandleAndNavigate("TP+70000000000", Order, Host, Host, screen));
            Assert.False(quick.TryHandleAndNavigate("QC7654321", Order, Host, Host, screen));
            Assert.False(orderUsers.OrderHasClient(Order, Host));
            Assert.Empty(screen.Router.NavigationStack);

            Assert.True(toppen.TryHandleAndNavigate("TP+79991112233", Order, Host, Host, screen));
            // A successful check-in stores the guest under UserKey together with the service's own
            // check-in type. The second check-in overwrites that entry.
            Assert.Equal("Toppen", (string)JObject.Parse(Host.TryGetOrderExternalDataByKey(Order, OrderUserService.UserKey))["CheckInType"]);
            Assert.True(quick.TryHandleAndNavigate("QC1234567", Order, Host, Host, screen));
            Assert.Equal("QuickCheckin", (string)JObject.Parse(Host.TryGetOrderExternalDataByKey(Order, OrderUserService.UserKey))["CheckInType"]);
            Assert.All(screen.Router.NavigationStack, v => Assert.IsType<LoyaltyViewModel>(v));
            // Each successful check-in pushes one loyalty screen, two in all.
            Assert.Equal(2, screen.Router.NavigationStack.Count);
        }
    }
}
