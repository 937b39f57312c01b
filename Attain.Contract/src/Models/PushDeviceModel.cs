/*
 * One device registered for push notifications, with its token masked.
 */
using System;
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class PushDeviceModel
    {
        public int Id { get; set; }
        public DeviceType Type { get; set; }
        public string TypeName { get; set; }
        public string Token { get; set; }
        public int TokenLength { get; set; }
        public DateTime SynchronizedAt { get; set; }
        public bool IsCurrent { get; set; }
    }
}
