using Clients.Certificates.Models;
using Clients.SailPlay.Models;

namespace Plugin.App.Models.Configs
{
    /// <summary>
    /// The plug-in's settings file. ScanRule is a regular expression applied to every scan;
    /// ToppenPrefix and QuickCheckinPrefix mark the two check-in codes.
    /// </summary>
    public class SailPlayPluginConfig
    {
        public SailPlayConfig SailPlay { get; set; }
        public CertificatesConfig CertificatesConfig { get; set; }
        public bool RegistrationEnabled { get; set; }
        public string ScanRule { get; set; }
        public string ToppenPrefix { get; set; }
        public string QuickCheckinPrefix { get; set; }
    }
}
