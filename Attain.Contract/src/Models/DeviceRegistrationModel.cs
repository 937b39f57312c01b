/*
 * Carries a single token string used to register a device.
 */
namespace Attain.Contract.Models
{
    public class DeviceRegistrationModel
    {
        public string Token { get; set; }
    }
}
