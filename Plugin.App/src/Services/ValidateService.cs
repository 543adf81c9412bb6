/*
 * Checks card and phone formats with fixed patterns and quick check-in values against the
 * configured prefix.
 */
using System;
using System.Text.RegularExpressions;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;

namespace Plugin.App.Services
{
    public class ValidateService : IValidateService
    {
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configService;

        public ValidateService(RemoteConfigurationService<SailPlayPluginConfig> configService)
        {
            _configService = configService;
        }

        /// <summary>
        /// Only 6 to 20 ASCII digits: "123456" passes, "12345" does not.
        /// </summary>
        public bool Card(string value) => Regex.IsMatch(value, "^[0-9]{6,20}$");

        /// <summary>
        /// +7, 7 or 8 then exactly 10 digits: "+79991112233" and "89991112233" pass, "9991112233"
        /// fails.
        /// </summary>
        public bool Phone(string value) => Regex.IsMatch(value, @"^(\+7|7|8)[0-9]{10}$");

        public bool QuickCheckin(string value)
        {
            var prefix = _configService.Get().QuickCheckinPrefix;
            return !string.IsNullOrEmpty(prefix) && value.StartsWith(prefix, StringComparison.Ordinal);
        }
    }
}
