/*
 * Places one node of an AchNetwork at X,Y coordinates with a style. It can reference an Ach, a
 * CORInd or a COROrg through three nullable foreign keys named by strings. No history type is
 * attached.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchNetworkNode : Versionable
{
    public override int Id { get; set; }

    [ForeignKey("Network")] public int NetworkId { get; set; } = 0;
    public virtual AchNetwork Network { get; set; }

    [ForeignKey("Ach")]
    public int? AchId { get; set; }

    public virtual CORAch Ach { get; set; }

    [ForeignKey("Ind")]
    public int? IndId { get; set; }

    public virtual CORInd Ind { get; set; }

    [ForeignKey("Org")]
    public int? OrgId { get; set; }

    public virtual COROrg Org { get; set; }

    public double X { get; set; }
    public double Y { get; set; }
    public string Style { get; set; }
}
