/*
 * Carries one default account setting, keeping its Value as a string beside a DataType, with
 * Category and Order for grouping and sorting and Options for selectable choices.
 */
using System.Collections.Generic;
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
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
}
