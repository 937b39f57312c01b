/*
 * Snapshot of SYSHighlight. Its strings are nullable and not required, so an instance can be
 * created empty and then filled by OnCreateHistory.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSHighlightHistory : History
    {
        public int Id { get; set; }
        public string? ProductVersion { get; set; }
        public bool Active { get; set; }
        public string? MimeType { get; set; }
        public string? Highlight { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
