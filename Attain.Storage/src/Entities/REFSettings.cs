/*
 * Defines a versioned setting that stores its Value as text next to a SettingDataType, plus a
 * history class that mirrors both. OnCreateHistory copies InternalRef, Title, Value and DataType
 * but not Id, which the history class takes through SetRecordId.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFSetting : VersionableWithHistory<REFSettingHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }

    /// <summary>
    /// Value stays a string whatever DataType says, and both go into the same snapshot.
    /// </summary>
    public string Value { get; set; }

    public SettingDataType DataType { get; set; }

    protected override void OnCreateHistory(REFSettingHistory history)
    {
        history.InternalRef = InternalRef;
        history.Title = Title;
        history.Value = Value;
        history.DataType = DataType;
    }
}

public class REFSettingHistory : History
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Title { get; set; }

    public string? Value { get; set; }

    public SettingDataType DataType { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
