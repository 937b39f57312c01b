using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// This is NOT a link table between individuals and security roles.
    /// It represents all effective or implicit security. For example,
    /// if ind1 has direct or derived (upward inheritance or lateral inheritance)
    /// access to ind2, then the CORIndToIndSecurity will have a record for ind1 and ind2
    /// to represent the "effective permission".
    /// </summary>
    public class CORIndToIndAccess : VersionableWithHistory<CORIndToIndAccessHistory>
    {
        public override int Id { get; set; }
        [ForeignKey("Ind1")]
        public int Ind1Id { get; set; }
        public virtual CORInd Ind1 { get; set; }
        [ForeignKey("Ind2")]
        public int Ind2Id { get; set; }
        public virtual CORInd Ind2 { get; set; }
        public int Degree { get; set; }
        [ForeignKey("Manager")]
        public int? ManagerId { get; set; }
        public virtual CORInd Manager { get; set; }
        public string CorrelationName { get; set; }
        public ProxyReason Reason { get; set; }
        protected override void OnCreateHistory(CORIndToIndAccessHistory history)
        {
            history.Ind1Id = Ind1Id;
            history.Ind2Id = Ind2Id;
            history.Degree = Degree;
            history.ManagerId = ManagerId;
            history.CorrelationName = CorrelationName;
            history.Reason = Reason;
        }
    }

    public class CORIndToIndAccessHistory : History
    {
        public int Id { get; set; }
        public int Ind1Id { get; set; }
        public int Ind2Id { get; set; }
        public int Degree { get; set; }
        public int? ManagerId { get; set; }
        public string CorrelationName { get; set; }
        public ProxyReason Reason { get; set; }

        public override void SetRecordId(int id) => Id = id;
    }
}
