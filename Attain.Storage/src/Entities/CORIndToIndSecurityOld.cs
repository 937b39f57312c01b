using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// This is NOT a link table between individuals and security roles.
    /// It represents all effective or implicit security. For example,
    /// if ind1 has direct or derived (upward inheritance or lateral inheritance)
    /// access to ind2, then the CORIndToIndSecurity will have a record for ind1 and ind2
    /// to represent the "effective permission".
    /// 
    /// Old implementation. Use `CORIndToIndSecurity` and `CORIndToIndAccess` instead.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay(
        $"Ind1={{{nameof(Ind1Id)}}}, " +
        $"Ind2={{{nameof(Ind2Id)}}}, " +
        $"R1={{{nameof(Role1Id)}}}, " +
        $"R2={{{nameof(Role2Id)}}}, " +
        $"D={{{nameof(Degree)}}}, L={{{nameof(Level)}}}, " +
        $"LC={{{nameof(LinkCount)}}}")]
    public class CORIndToIndSecurityOld: LinkWithHistory<CORIndToIndSecurityOldHistory>
    {
        [Key]
        [ForeignKey("Ind1")]
        public int Ind1Id { get; set; }
        [Key]
        [ForeignKey("Ind2")]
        public int Ind2Id { get; set; }
        public virtual CORInd Ind1 { get; set; }
        public virtual CORInd Ind2 { get; set; }
        [ForeignKey("Role1")]
        public int Role1Id { get; set; }
        [ForeignKey("Role2")]
        public int Role2Id { get; set; }
        public virtual SECRole Role1 { get; set; }
        public virtual SECRole Role2 { get; set; }
        public int EffectivePermission1 { get; set; }
        public int EffectivePermission2 { get; set; }
        [ForeignKey(nameof(LinkType))]
        public int? LinkTypeId { get; set; }
        public virtual REFLinkType LinkType { get; set; }
        public LinkSource LinkSource { get; set; }
        /// <summary>
        /// Indicates if there are multiple sources for this access.
        /// </summary>
        public LinkSource Multilink { get; set; }
        /// <summary>
        /// Number of times this Ind1 has access to Ind2 due to different sources.
        /// </summary>
        public int LinkCount { get; set; }
        /// <summary>
        /// Distance from DIRECT LINK that the individual has access to shared individual (1 = Direct Link)
        /// </summary>
        public int Level { get; set; }
        public int Degree { get; set; }

        protected override void OnCreateLinkHistory(CORIndToIndSecurityOldHistory history)
        {
            history.Ind1Id = Ind1Id;
            history.Ind2Id = Ind2Id;
            history.Role1Id = Role1Id;
            history.Role2Id = Role2Id;
            history.EffectivePermission1 = EffectivePermission1;
            history.EffectivePermission2 = EffectivePermission2;
            history.LinkTypeId = LinkTypeId;
            history.LinkSource = LinkSource;
            history.Multilink = Multilink;
            history.Level = Level;
            history.Degree = Degree;
            history.LinkCount = LinkCount;

        }
    }

    public class CORIndToIndSecurityOldHistory : LinkHistory
    {
        public int Ind1Id { get; set; }
        public int Ind2Id { get; set; }
        public int Role1Id { get; set; }
        public int Role2Id { get; set; }
        public int EffectivePermission1 { get; set; }
        public int EffectivePermission2 { get; set; }
        public int? LinkTypeId { get; set; }
        public LinkSource LinkSource { get; set; }
        public LinkSource Multilink { get; set; }
        public int LinkCount { get; set; }
        public int Level { get; set; }
        public int Degree { get; set; }
    }
}
