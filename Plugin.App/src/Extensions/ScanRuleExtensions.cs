using System.Text.RegularExpressions;
using Plugin.App.Models.Configs;

namespace Plugin.App.Extensions
{
    public static class ScanRuleExtensions
    {
        /// <summary>
        /// Returns group 1 of the rule's match, or the whole match when the rule has no group.
        /// Without a rule, or when it does not match, the value comes back unchanged.
        /// </summary>
        public static string UseScanRule(this string value, SailPlayPluginConfig config)
        {
            if (string.IsNullOrEmpty(config.ScanRule)) return value;
            var match = Regex.Match(value, config.ScanRule);
            if (!match.Success) return value;
            return match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
        }
    }
}
