/*
 * Versioned device record with a Token, a DeviceType and a SynchronizedAt time. OnCreateHistory
 * copies all four stored values into SYSDeviceHistory, and GetRecordId exposes Id.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System;

namespace Attain.Storage.Entities
{
    public class SYSDevice : VersionableWithHistory<SYSDeviceHistory>
    {
        public override int Id { get; set; }

        public string Token { get; set; }
        public DeviceType Type { get; set; }
        public DateTime SynchronizedAt { get; set; }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        public override int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSDeviceHistory history)
        {
            history.Id = Id;
            history.Token = Token;
            history.Type = Type;
            history.SynchronizedAt = SynchronizedAt;
        }
    }
}
