/*
 * Unknown is 0 and the platforms are numbered 1 to 7; WebBrowser is 7.
 */
namespace Attain.Contract.Enums;

public enum DeviceType
{
    Unknown = 0,
    iOS = 1,
    Android = 2,
    MacOS = 3,
    Windows = 4,
    AppleTV = 5,
    AppleWatch = 6,
    WebBrowser = 7,
}
