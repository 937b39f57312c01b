using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class IndProxy : VersionableWithHistory<IndProxyHistory>
    {
        public override int Id { get; set; }
        [ForeignKey("Ind")]
        public int IndId { get; set; } // Giver
        public virtual CORInd Ind { get; set; }
        [ForeignKey("ProxyInd")]
        public int ProxyIndId { get; set; } // Receiver
        public virtual CORInd ProxyInd { get; set; }
        public ProxyReportsMode Reports { get; set; }
        [ForeignKey("InheritInd")]
        public int? InheritIndId { get; set; } // Giver
        public virtual CORInd InheritInd { get; set; }
        /// <summary>
        /// Unique record ID of the entity.
        /// </summary>
        public override int GetRecordId() => Id;

        /// <summary>
        /// Can be used to read the database entity and automatically update the
        /// history record with values from the entity.
        /// </summary>
        /// <param name="history"></param>
        protected override void OnCreateHistory(IndProxyHistory history)
        {
            history.Id = Id;
            history.IndId = IndId;
            history.ProxyIndId = ProxyIndId;
            history.Reports = Reports;
            history.InheritIndId = InheritIndId;
        }
    }
    public class IndProxyHistory : History
    {
        public int Id { get; set; }
        public int IndId { get; set; }
        public int ProxyIndId { get; set; }
        public ProxyReportsMode Reports { get; set; }
        public int? InheritIndId { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
