/*
 * Push notification status of the current account: whether push is on, whether Firebase is
 * configured, and the account's registered devices (the calling browser's token marked).
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class PushStatusModel
    {
        public bool PushEnabled { get; set; }
        public bool FcmConfigured { get; set; }
        public int AccountId { get; set; }
        public bool CurrentRegistered { get; set; }
        public List<PushDeviceModel> Devices { get; set; } = new();
    }
}
