/*
 * FTP is 0, so a default value reads as FTP rather than as an unknown source.
 */
namespace Attain.Contract.Enums;

public enum ExtractSource
{
    FTP = 0,
    API = 1,
    UI = 2,
    ScimApi = 3,
    DataProvider = 4
}
