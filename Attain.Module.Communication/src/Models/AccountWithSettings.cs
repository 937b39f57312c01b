using Attain.Storage.Entities;

namespace Attain.Module.Communication.Models;

/// <summary>
/// A recipient of a communication (an account, or the external recipients of the rule) with the
/// communication setting that applies to it.
/// </summary>
public class AccountWithSettings
{
    public CORAccount Account { get; set; }

    public List<RULActToExt> ExternalRecipients { get; set; } = new();

    public bool Mute { get; set; }

    public int? ScheduleId { get; set; }

    public int? TimeframeId { get; set; }

    public int ActionId { get; set; }
}
