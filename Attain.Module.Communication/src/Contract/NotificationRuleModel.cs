namespace Attain.Module.Communication.Contract;

/// <summary>
/// A notification rule as shown to an account: its setting described in words.
/// </summary>
public class NotificationRuleModel
{
    public int Id { get; set; }

    /// <summary>Where the setting comes from: "Custom Rule", "Organization Rule", "Site Rule" or "System Rule".</summary>
    public string Scope { get; set; }

    public int RuleId { get; set; }

    public string Title { get; set; }

    public string EventType { get; set; }

    public int ActionId { get; set; }

    public string Action { get; set; }

    public bool Mute { get; set; }

    /// <summary>When the communication is sent.</summary>
    public string Schedule { get; set; }

    /// <summary>When the event must have occurred.</summary>
    public string Ocurred { get; set; }

    /// <summary>The ranges the setting applies to, or "Any".</summary>
    public string Range { get; set; }
}
