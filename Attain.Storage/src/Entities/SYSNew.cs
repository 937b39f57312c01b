/*
 * Versioned record tied to an account, holding a Title, a Description, a Receipt flag and a
 * ReceiptDevice string. OnCreateHistory copies the six stored values into SYSNewHistory but not
 * the Account navigation.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSNew : VersionableWithHistory<SYSNewHistory>
    {
        public override int Id { get; set; }

        [ForeignKey("Account")]
        public int AccountId { get; set; }
        public virtual CORAccount Account { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public bool Receipt { get; set; }
        /// <summary>
        /// A plain string, not a foreign key to SYSDevice.
        /// </summary>
        public string ReceiptDevice { get; set; }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        override public int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSNewHistory history)
        {
            history.Id = Id;
            history.AccountId = AccountId;
            history.Title = Title;
            history.Description = Description;
            history.Receipt = Receipt;
            history.ReceiptDevice = ReceiptDevice;
        }
    }
}
