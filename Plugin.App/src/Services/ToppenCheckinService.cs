/*
 * Checks a value for the configured Toppen prefix and looks the rest up as a phone number. A guest
 * found is recorded on the order as a Toppen check-in, and the loyalty screen is pushed. It
 * returns false, doing nothing, when the prefix is unset, the value lacks it or the lookup fails.
 */
using System;
using Clients.SailPlay.Enums;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Services
{
    /// <summary>
    /// A value that starts with ToppenPrefix carries the guest's phone after the prefix.
    /// </summary>
    public class ToppenCheckinService : IToppenCheckinService
    {
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configService;
        private readonly ISailPlayUserService _userService;
        private readonly IOrderUserService _orderUserService;
        private readonly IViewService _viewService;

        public ToppenCheckinService(RemoteConfigurationService<SailPlayPluginConfig> configService, ISailPlayUserService userService,
            IOrderUserService orderUserService, IViewService viewService)
        {
            _configService = configService;
            _userService = userService;
            _orderUserService = orderUserService;
            _viewService = viewService;
        }

        public bool TryHandleAndNavigate(string value, IOrder order, IViewManager viewManager, IOperationService operationService, IScreen screen)
        {
            var prefix = _configService.Get().ToppenPrefix;
            // An empty or unset prefix turns Toppen check-in off; the match is ordinal, so case
            // counts.
            if (string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, StringComparison.Ordinal)) return false;

            // With prefix "T:", "T:79991112233" looks up phone "79991112233"; the phone is not run
            // through IValidateService.Phone.
            var userData = _userService.GetUserDataByPhone(value.Substring(prefix.Length));
            if (userData.Status != ResponceStatus.Ok) return false;

            _orderUserService.AddUser(order, userData, CheckInType.Toppen, operationService);
            _viewService.NavigateToLoyalty(screen, viewManager, operationService, order);
            return true;
        }
    }
}
