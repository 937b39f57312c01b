/*
 * Versioned record that holds a Count and a Date under an InternalRef for one CORInd.
 * OnCreateHistory copies all five stored values into SYSNotificationHistory, and GetRecordId
 * exposes Id.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSNotification : VersionableWithHistory<SYSNotificationHistory>
    {
        public override int Id { get; set; }
        /// <summary>
        /// ForeignKey names the Ind navigation. Because IndId is not nullable, EF treats the
        /// relationship as required.
        /// </summary>
        [ForeignKey("Ind")]
        public int IndId { get; set; }
        public virtual CORInd Ind { get; set; }
        public string InternalRef { get; set; }
        public int Count { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSNotificationHistory history)
        {
            history.Id = Id;
            history.IndId = IndId;
            history.InternalRef = InternalRef;
            history.Count = Count;
            history.Date = Date;
        }
    }
}
