/*
 * Describes a default account setting: its reference and title, a category for grouping, a stored
 * Value of the given DataType, a label, a sort order and the selectable options.
 */
using Attain.Contract.Enums;
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class AccountDefaultSettingModel
{
    public int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }
    public string Category { get; set; }
    public string Value { get; set; }
    public string Label { get; set; }
    public SettingDataType DataType { get; set; }
    public int Order { get; set; }
    public ICollection<AccountSettingsOptionModel> Options { get; set; }
}
