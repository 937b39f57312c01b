/*
 * Versioned job definition with nullable InternalRef, Title, Schedule and Timezone strings, plus
 * an Active flag and a JobType. OnCreateHistory copies each of the seven stored values into
 * SYSJobHistory, in an order that has no effect.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSJob : VersionableWithHistory<SYSJobHistory>
    {
        public override int Id { get; set; }
        public string? InternalRef { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// Stored as an opaque string; nothing here parses or checks it.
        /// </summary>
        public string? Schedule { get; set; }
        public string? Timezone { get; set; }
        public bool Active { get; set; }
        public JobType Type { get; set; }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSJobHistory history)
        {
            history.Id = Id;
            history.Title = Title;
            history.Schedule = Schedule;
            history.Timezone = Timezone;
            history.Active = Active;
            history.Type = Type;
            history.InternalRef = InternalRef;
        }
    }
}
