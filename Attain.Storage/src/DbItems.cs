/*
 * Gives table names as string constants, each built with nameof so that its value is exactly the
 * member's own name; renaming a member therefore renames the table it points to.
 */
namespace Attain.Storage;

/// <summary>
/// Names of the tables of the Attain storage, as the mappings give them to their entities.
/// </summary>
public static class DbItems
{
    public const string REFLinkType = nameof(REFLinkType);
    public const string REFSetting = nameof(REFSetting);
    /// <summary>
    /// Names of history tables carry the _History suffix.
    /// </summary>
    public const string REFSetting_History = nameof(REFSetting_History);
    public const string REFSignalType = nameof(REFSignalType);
    public const string REFSignalType_History = nameof(REFSignalType_History);
    public const string REFSort_History = nameof(REFSort_History);
    public const string REFStatus = nameof(REFStatus);
    public const string REFStatus_History = nameof(REFStatus_History);
    public const string REFSuggestion_History = nameof(REFSuggestion_History);
    public const string REFSupportCategory = nameof(REFSupportCategory);
    public const string REFSupportCategory_History = nameof(REFSupportCategory_History);
    public const string REFTemplate_History = nameof(REFTemplate_History);
}
