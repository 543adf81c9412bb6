/*
 * Looks up loyalty guests by card or phone, making a client from the current config for each call.
 * The two public methods differ only in the query parameter they send.
 */
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Services
{
    public class SailPlayUserService : ISailPlayUserService
    {
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configService;
        private readonly ILogger _logger;

        public SailPlayUserService(RemoteConfigurationService<SailPlayPluginConfig> configService, ILogger logger)
        {
            _configService = configService;
            _logger = logger;
        }

        /// <summary>
        /// The card number goes out as origin_user_id.
        /// </summary>
        public UserData GetUserData(string card) => GetUserInfo("origin_user_id", card);

        public UserData GetUserDataByPhone(string phone) => GetUserInfo("user_phone", phone);

        /// <summary>
        /// A request that failed, with no answer from the service, gives Status Error.
        /// </summary>
        private UserData GetUserInfo(string parameterName, string value)
        {
            var response = new SailPlayClient(_configService.Get().SailPlay, _logger).GetUserInfo(parameterName, value);
            // A successful answer is returned as parsed, so its own Status decides, and callers
            // check it.
            return response.IsSuccessful && response.Data != null
                ? response.Data
                : new UserData { Status = ResponceStatus.Error, Message = response.ErrorMessage };
        }
    }
}
