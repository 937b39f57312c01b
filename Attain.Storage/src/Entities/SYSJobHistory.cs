/*
 * Snapshot of SYSJob with the same nullable strings, Active flag and JobType. SetRecordId
 * overwrites Id with the source record's key.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSJobHistory : History
    {
        public int Id { get; set; }
        public string? InternalRef { get; set; }
        public string? Title { get; set; }
        public string? Schedule { get; set; }
        public string? Timezone { get; set; }
        public bool Active { get; set; }
        public JobType Type { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
