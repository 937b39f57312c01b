/*
 * Achievement is 0, so an unset subject reads as Achievement rather than as none.
 */
namespace Attain.Contract.Enums;

public enum ActivitySubject
{
    Achievement = 0,
    Individual = 1,
    Indicator = 2,
    Note = 3,
    Hyperlink = 4,
    Attachment = 5
}
