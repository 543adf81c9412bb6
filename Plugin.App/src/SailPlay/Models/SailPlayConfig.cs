/*
 * Base address, API token and store department sent with every loyalty request.
 */
namespace Clients.SailPlay.Models
{
    public class SailPlayConfig
    {
        public string Server { get; set; }
        public string Token { get; set; }
        public string StoreDepartmentId { get; set; }
    }
}
