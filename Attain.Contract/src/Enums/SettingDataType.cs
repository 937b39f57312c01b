/*
 * String is 0, so a setting with no type given is treated as a string.
 */
namespace Attain.Contract.Enums;

public enum SettingDataType
{
    String = 0,
    Number = 1,
    Bool = 2,
    SsList = 3,  // Single-Select List (id saved as string)
    MsList = 4,  // Multi-Select List
    Passwd = 5,  // Encrypt/decrypt
    Custom = 6,

    // Another name of Passwd: settings that hold a secret.
    Secret = Passwd,
    Password = Passwd,

    // Upper-case names used by the module seeders.
    STRING = String,
    INTEGER = Number,
    BOOLEAN = Bool,
    ENCRYPTED = Passwd,
}
