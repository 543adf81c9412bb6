/*
 * Connection settings for the certificates client. IsConfigured is true only when all three values
 * are non-blank.
 */
using System;

namespace Clients.Certificates.Models
{
    public class CertificatesConfig
    {
        public string Server { get; set; }
        public string TenantSlug { get; set; }
        public string ClientSecret { get; set; }

        public bool IsConfigured()
        {
            return !String.IsNullOrWhiteSpace(Server)
                && !String.IsNullOrWhiteSpace(TenantSlug)
                && !String.IsNullOrWhiteSpace(ClientSecret);
        }
    }
}
