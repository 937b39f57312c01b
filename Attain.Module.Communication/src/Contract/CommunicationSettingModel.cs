namespace Attain.Module.Communication.Contract;

/// <summary>
/// A communication setting of one scope (site, organization or account) for a rule and action.
/// </summary>
public class CommunicationSettingModel
{
    public int Id { get; set; }

    public CommunicationSettingScope Scope { get; set; }

    /// <summary>The organization of an organization setting.</summary>
    public int? OrgId { get; set; }

    /// <summary>The account of an account setting.</summary>
    public int? AccId { get; set; }

    public int RuleId { get; set; }

    public int ActionId { get; set; }

    public bool Mute { get; set; }

    public int? ScheduleId { get; set; }

    public int? TimeframeId { get; set; }

    /// <summary>Whether the levels below may customize the setting.</summary>
    public bool Customizable { get; set; }

    public CommunicationType Type { get; set; }

    /// <summary>
    /// The ranges of an account setting: pairs of range point ID and level (0 for none).
    /// </summary>
    public int[][] Ranges { get; set; }
}
