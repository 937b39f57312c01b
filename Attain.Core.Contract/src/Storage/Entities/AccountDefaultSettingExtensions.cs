/*
 * Copies each field of a stored account default setting entity into a new
 * AccountDefaultSettingModel; nothing is computed, validated or looked up on the way.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class AccountDefaultSettingExtensions
    {
        public static AccountDefaultSettingModel ToModel(this AccountDefaultSetting e)
            => new AccountDefaultSettingModel
            {
                Id = e.Id,
                InternalRef = e.InternalRef,
                Title = e.Title,
                Category = e.Category,
                DataType = e.DataType,
                Value = e.Value,
                Order = e.Order
            };
    }
}
