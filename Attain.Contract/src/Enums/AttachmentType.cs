/*
 * Uri is 0, so a default value reads as a link attachment type.
 */
namespace Attain.Contract.Enums;

public enum AttachmentType
{
    Uri = 0,
    File = 1,
    Source = 2,
    Communications = 3,
    Sharepoint = 4
}
