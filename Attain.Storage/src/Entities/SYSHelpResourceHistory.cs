/*
 * Snapshot of SYSHelpResource with nullable Data and a separate Size. SetRecordId overwrites Id
 * with the source record's key.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSHelpResourceHistory : History
    {
        public int Id { get; set; }

        public string InternalRef { get; set; }
        public string MimeType { get; set; }
        public byte[]? Data { get; set; }
        public long Size { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
