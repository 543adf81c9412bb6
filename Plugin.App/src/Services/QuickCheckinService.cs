/*
 * Handles a value as a quick check-in. The value must pass IValidateService.QuickCheckin, and the
 * part after the configured prefix is looked up as a card. A guest found with Status Ok is
 * recorded on the order as a QuickCheckin, and then the loyalty screen is pushed. Any failed step
 * returns false with the order and screen untouched.
 */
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
    /// A value that IValidateService.QuickCheckin accepts carries the guest's card number after
    /// QuickCheckinPrefix.
    /// </summary>
    public class QuickCheckinService : IQuickCheckinService
    {
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configService;
        private readonly IValidateService _validateService;
        private readonly ISailPlayUserService _userService;
        private readonly IOrderUserService _orderUserService;
        private readonly IViewService _viewService;

        public QuickCheckinService(RemoteConfigurationService<SailPlayPluginConfig> configService, IValidateService validateService,
            ISailPlayUserService userService, IOrderUserService orderUserService, IViewService viewService)
        {
            _configService = configService;
            _validateService = validateService;
            _userService = userService;
            _orderUserService = orderUserService;
            _viewService = viewService;
        }

        public bool TryHandleAndNavigate(string value, IOrder order, IViewManager viewManager, IOperationService operationService, IScreen screen)
        {
            if (!_validateService.QuickCheckin(value)) return false;

            // Validation proved the value starts with the prefix, so Substring cannot run past its
            // end; with prefix "QC", "QC123456" looks up card "123456".
            var userData = _userService.GetUserData(value.Substring(_configService.Get().QuickCheckinPrefix.Length));
            // A lookup that failed or found no guest stops here, before anything is written to the
            // order.
            if (userData.Status != ResponceStatus.Ok) return false;

            _orderUserService.AddUser(order, userData, CheckInType.QuickCheckin, operationService);
            _viewService.NavigateToLoyalty(screen, viewManager, operationService, order);
            return true;
        }
    }
}
