/*
 * Release body, carrying only the order reference and idempotency key from OrderRequest.
 */
using Newtonsoft.Json;

namespace Clients.Certificates.Models
{
    public class ReleaseRequest : OrderRequest
    {
    }
}
