/*
 * Versioned help entry keyed by InternalRef, with Content in a HelpContentFormat. OnCreateHistory
 * copies all four stored values into SYSHelpHistory, and GetRecordId exposes Id.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSHelp : VersionableWithHistory<SYSHelpHistory>
    {
        public override int Id { get; set; }

        public string InternalRef { get; set; }
        public string Content { get; set; }
        public HelpContentFormat Format { get; set; }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSHelpHistory history)
        {
            history.Id = Id;
            history.InternalRef = InternalRef;
            history.Content = Content;
            history.Format = Format;
        }
    }
}
