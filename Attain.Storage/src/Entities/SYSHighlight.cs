/*
 * Versioned highlight holding a product version, an Active flag, a MimeType and the highlight
 * content. OnCreateHistory copies all five stored values into SYSHighlightHistory, and GetRecordId
 * exposes Id.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSHighlight : VersionableWithHistory<SYSHighlightHistory>
    {
        public override int Id { get; set; }
        /// <summary>
        /// Because these four are required, the compiler makes every object initializer that
        /// creates a SYSHighlight set them.
        /// </summary>
        public required string ProductVersion { get; set; }
        public required bool Active { get; set; }
        public required string MimeType { get; set; }
        public required string Highlight { get; set; }

        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSHighlightHistory history)
        {
            history.Id = Id;
            history.ProductVersion = ProductVersion;
            history.Active = Active;
            history.MimeType = MimeType;
            history.Highlight = Highlight;
        }
    }
}
