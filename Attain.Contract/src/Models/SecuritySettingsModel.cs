/*
 * Holds permission flags covering achievement viewing and editing, notes, individuals, proxying,
 * admin, linking, security editing and individual attachments; all default to false.
 */
namespace Attain.Contract.Models;

public class SecuritySettingsModel
{
    public bool CanViewAchievement { get; set; }
    public bool CanAddNotes { get; set; }
    public bool CanEditAchievement { get; set; }
    public bool CanEditIndividual { get; set; }
    public bool CanProxy { get; set; }
    public bool IsAdmin { get; set; }
    public bool CanLinkAchToAch { get; set; }
    public bool CanEditSecurity { get; set; }
    /// <summary>
    /// These two split linking by direction: this achievement up to another, or another up to this
    /// one.
    /// </summary>
    public bool CanLinkThisAchUpToOtherAch { get; set; }
    public bool CanLinkOtherAchUpToThisAch { get; set; }
    public bool CanSeeIndAttachments { get; set; }
}
