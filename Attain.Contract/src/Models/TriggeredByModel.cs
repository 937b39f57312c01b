/*
 * Holds two optional ids, AccountId and ProxyIndId, and either may be null.
 */
namespace Attain.Contract.Models
{
    public class TriggeredByModel
    {
        public int? AccountId { get; set; }
        public int? ProxyIndId { get; set; }
    }
}
