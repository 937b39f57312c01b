/*
 * Unset is 0, so On and Off are both explicit choices.
 */
namespace Attain.Contract.Enums;

public enum LocalStorageMode
{
    Unset = 0,
    On = 1,
    Off = 2
}
