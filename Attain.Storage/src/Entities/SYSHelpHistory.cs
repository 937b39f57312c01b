/*
 * Snapshot of SYSHelp with the same InternalRef, Content and Format. SetRecordId overwrites Id
 * with the source record's key.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSHelpHistory : History
    {
        public int Id { get; set; }

        public string InternalRef { get; set; }
        public string Content { get; set; }
        public HelpContentFormat Format { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
