/*
 * Unknown is 0, so an unset value reads as neither an image nor an attachment.
 */
namespace Attain.Contract;

/// <summary>Discriminates image and attachment resources in the Help Center.</summary>
public enum HelpResourceType
{
    Unknown = 0,
    Image = 1,
    Attachment = 2
}
