/*
 * Maps the loyalty service's promo code answer to a PromocodeStatus and writes a code onto an
 * order as external data. CheckPromocode makes a client from the current config on every call;
 * AddPromocode stores the string without checking it.
 */
using Clients.SailPlay.Clients;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services
{
    public class OrderPromocodeService : IOrderPromocodeService
    {
        /// <summary>
        /// The order's external data entry that holds the promo code.
        /// </summary>
        public const string PromocodeKey = "SailPlayPromocode";

        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configService;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;

        public OrderPromocodeService(RemoteConfigurationService<SailPlayPluginConfig> configService, IOperationService operationService, ILogger logger)
        {
            _configService = configService;
            _operationService = operationService;
            _logger = logger;
        }

        public PromocodeStatus CheckPromocode(string code)
        {
            var response = new SailPlayClient(_configService.Get().SailPlay, _logger).GetPromocode(code);
            // No answer or an empty body is Error, kept apart from a code the service does not
            // know.
            if (!response.IsSuccessful || response.Data == null) return PromocodeStatus.Error;
            if ((string)response.Data["status"] != "ok") return PromocodeStatus.NotFound;
            // A missing or false is_active gives NotAvailable; for example, status ok with
            // is_active false.
            return (bool?)response.Data["is_active"] == true ? PromocodeStatus.Ok : PromocodeStatus.NotAvailable;
        }

        public void AddPromocode(IOrder order, string code)
        {
            _operationService.AddOrderExternalData(order, PromocodeKey, code);
        }
    }
}
