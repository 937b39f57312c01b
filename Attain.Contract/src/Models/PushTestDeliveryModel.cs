/*
 * One delivery of a test push: the target device (token masked), whether it was sent, the
 * Firebase message id, or the error and whether Firebase no longer knows the token.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class PushTestDeliveryModel
    {
        public string Token { get; set; }
        public DeviceType Type { get; set; }
        public string TypeName { get; set; }
        public bool Registered { get; set; }
        public bool Sent { get; set; }
        public string MessageId { get; set; }
        public string ErrorCode { get; set; }
        public string Error { get; set; }
        public bool TokenUnknown { get; set; }
    }
}
