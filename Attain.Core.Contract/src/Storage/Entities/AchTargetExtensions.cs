/*
 * Maps an achievement target to its item model. It produces both a plain two-decimal string and a
 * display string decorated by the target type, and builds the matching condition model from a
 * condition id.
 */
using System.Globalization;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
    public static class AchTargetExtensions
    {
        public static TargetItemModel ToItemModel(this AchTarget tar)
        {
            // A fixed comma group separator and dot decimal separator keep the output the same
            // whatever the current culture is.
            var formatter = new NumberFormatInfo { NumberGroupSeparator = ",", NumberDecimalSeparator = "." };
            var number = tar.Value.ToString("#,0.00", formatter);
            // Type "fin" adds a leading dollar sign and "pct" adds a trailing percent sign. For
            // 1234.5 that gives "$1,234.50" or "1,234.50%"; a missing type gives the bare number.
            var value = (tar.Type?.InternalRef == "fin" ? "$" : "") + number + (tar.Type?.InternalRef == "pct" ? "%" : "");
            return new TargetItemModel {
                Id = tar.Id,
                Label = tar.Title,
                Value = tar.Value.ToString("0.00", formatter),
                FormattedValue = value,
                ItemType = tar.Type?.ToItemModel(),
                Condition = TargetConditionToModel(tar.ConditionRef),
                UniqueId = tar.UniqueId
            };
        }

        /// <summary>
        /// Any id other than GreaterThanOrEqual, including unknown ids, is described as
        /// less-than-or-equal, while Id keeps the value passed in.
        /// </summary>
        public static TargetConditionModel TargetConditionToModel(int conditionId)
        {
            return new TargetConditionModel
            {
                Id = conditionId,
                InternalId = conditionId == (int)TargetConditionEnum.GreaterThanOrEqual ? "gte" : "lte",
                Title = conditionId == (int)TargetConditionEnum.GreaterThanOrEqual ? "Greater than or equal to" : "Less than or equal to",
                Order = conditionId == (int)TargetConditionEnum.GreaterThanOrEqual ? 1 : 2,
                Default = conditionId == (int)TargetConditionEnum.GreaterThanOrEqual,
            };
        }
    }
}
