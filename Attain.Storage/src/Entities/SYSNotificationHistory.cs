/*
 * Snapshot of SYSNotification that keeps IndId as a bare key. SetRecordId overwrites Id with the
 * source record's key.
 */
using Attain.Storage.Contract;
using System;

namespace Attain.Storage.Entities
{
    public class SYSNotificationHistory : History
    {
        public int Id { get; set; }
        public int IndId { get; set; }
        public string InternalRef { get; set; }
        public int Count { get; set; }
        public DateTime Date { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
