/*
 * Versioned help resource holding binary Data with its MimeType, Size and InternalRef.
 * OnCreateHistory copies all five stored values into SYSHelpResourceHistory.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSHelpResource : VersionableWithHistory<SYSHelpResourceHistory>
    {
        public override int Id { get; set; }

        public string InternalRef { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// Nullable, so a row may have no content. Size is a separate value and is not computed
        /// from Data here.
        /// </summary>
        public byte[]? Data { get; set; }
        public long Size { get; set; }

        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSHelpResourceHistory history)
        {
            history.Id = Id;
            history.InternalRef = InternalRef;
            history.MimeType = MimeType;
            // Assigns the same array reference, so the snapshot and the entity share one byte
            // array in memory.
            history.Data = Data;
            history.Size = Size;
        }
    }
}
