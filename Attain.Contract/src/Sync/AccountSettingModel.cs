/*
 * Carries one setting for one account. InternalRef names the setting, Value holds its text,
 * Options is a second text field, and AccountId scopes the row.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Sync
{
    public class AccountSettingModel
    {
        public int Id { get; set; }
        public int AccountId { get; set; }

        public string InternalRef { get; set; }
        public string Value { get; set; }
        public string Options { get; set; }
    }
}
