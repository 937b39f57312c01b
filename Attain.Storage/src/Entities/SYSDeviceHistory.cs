/*
 * Snapshot of SYSDevice with the same Token, Type and SynchronizedAt properties. SetRecordId
 * overwrites Id with the source record's key.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class SYSDeviceHistory : History
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public DeviceType Type { get; set; }
        public DateTime SynchronizedAt { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
