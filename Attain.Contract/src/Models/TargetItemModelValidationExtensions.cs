/*
 * Validates a target: label, condition, type and value are each checked independently, and all
 * failures are thrown together in one ValidationException.
 */
using Attain.Contract.Exceptions;
using System.Globalization;

namespace Attain.Contract.Models;

public static class TargetItemModelValidationExtensions
{
    public static void Validate(this TargetItemModel source)
    {
        var validationErrors = new List<ValidationErrorModel>();

        if (string.IsNullOrWhiteSpace(source.Label))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Label),
                Message = "Target label cannot be empty."
            });
        }

        // Only condition ids 1 and 2 are accepted, and a missing condition fails too.
        if (source.Condition == null || (source.Condition.Id != 1 && source.Condition.Id != 2))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Condition),
                Message = "Target condition is wrong."
            });
        }

        // Any positive type id passes; a null type or an id of 0 or below fails.
        if (source.ItemType == null || source.ItemType.Id <= 0)
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.ItemType),
                Message = "Target type is wrong."
            });
        }

        if (string.IsNullOrWhiteSpace(source.Value))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Value),
                Message = "Target value cannot be empty."
            });
        }
        else
        {
            // The numeric check reads FormattedValue rather than Value, after removing spaces, "$"
            // and "%", with comma as the group separator and dot as the decimal separator.
            // "$1,234.50" becomes "1,234.50" and parses, "abc" fails, and a null FormattedValue
            // fails even when Value is filled.
            if (!Decimal.TryParse(source.FormattedValue?.Replace(" ", "").Replace("$", "").Replace("%", ""), NumberStyles.Number, new NumberFormatInfo() { NumberGroupSeparator = ",", NumberDecimalSeparator = "." }, out var _))
            {
                validationErrors.Add(new ValidationErrorModel
                {
                    Source = nameof(source.Value),
                    Message = "Please tell us a value using only numbers and a decimal point."
                });
            }
        }

        if (validationErrors.Count > 0)
        {
            throw new ValidationException("Validation errors occurred.") { Errors = validationErrors };
        }
    }
}
