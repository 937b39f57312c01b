/*
 * Defines an account-level default setting, identified by InternalRef and grouped by Category, and
 * its history snapshot. Value is kept as a string next to a SettingDataType, and Order is a plain
 * int. OnCreateHistory copies all seven properties, Id included, into
 * AccountDefaultSettingHistory.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities
{
    public class AccountDefaultSetting : VersionableWithHistory<AccountDefaultSettingHistory>
    {
        public override int Id { get; set; }

        public string InternalRef { get; set; }

        public string Title { get; set; }

        public string Category { get; set; }

        public string Value { get; set; }
        public SettingDataType DataType { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Unlike some sibling entities, this also copies Id. The history's Id is therefore set
        /// here as well as by SetRecordId.
        /// </summary>
        protected override void OnCreateHistory(AccountDefaultSettingHistory history)
        {
            history.Id = Id;
            history.InternalRef = InternalRef;
            history.Title = Title;
            history.Category = Category;
            history.Value = Value;
            history.DataType = DataType;
            history.Order = Order;
        }
    }

    public class AccountDefaultSettingHistory : History
    {
        public int Id { get; set; }

        public string InternalRef { get; set; }

        public string Title { get; set; }

        public string Category { get; set; }

        public string Value { get; set; }
        public SettingDataType DataType { get; set; }

        public int Order { get; set; }

        public override void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
