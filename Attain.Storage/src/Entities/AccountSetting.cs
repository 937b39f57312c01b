/*
 * Stores one account's value for a setting, linked both to the account and, through DefaultId, to
 * an AccountDefaultSetting, together with a history snapshot. OnCreateHistory copies Id, both
 * foreign-key ids, InternalRef and Value.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class AccountSetting : VersionableWithHistory<AccountSettingHistory>
    {
        public override int Id { get; set; }

        [ForeignKey(nameof(Account))] public int AccountId { get; set; }

        public virtual CORAccount Account { get; set; }

        public string InternalRef { get; set; }

        public string Value { get; set; }

        [ForeignKey(nameof(Default))] public int DefaultId { get; set; }

        public virtual AccountDefaultSetting Default { get; set; }

        protected override void OnCreateHistory(AccountSettingHistory history)
        {
            history.Id = Id;
            history.AccountId = AccountId;
            history.InternalRef = InternalRef;
            history.Value = Value;
            history.DefaultId = DefaultId;
        }
    }

    public class AccountSettingHistory : History
    {
        public int Id { get; set; }

        /// <summary>
        /// This is nullable here although the entity's AccountId is not. History rows therefore
        /// allow a missing account, while OnCreateHistory always writes a value; DefaultId below
        /// follows the same pattern.
        /// </summary>
        public int? AccountId { get; set; }

        public string InternalRef { get; set; }

        public string Value { get; set; }

        public int? DefaultId { get; set; }

        public override void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
