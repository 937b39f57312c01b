/*
 * Requires an indicator to have a Title that is not null, empty or whitespace, and a Date; both
 * failures are reported together in one ValidationException.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Models;

public static class IndicatorItemModelValidationExtensions
{
    public static void Validate(this IndicatorItemModel source)
    {
        var validationErrors = new List<ValidationErrorModel>();

        if (string.IsNullOrWhiteSpace(source.Title))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Title),
                Message = "Indicator cannot be empty."
            });
        }

        // Only presence is checked; any date value passes, past or future.
        if (!source.Date.HasValue)
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Date),
                Message = "Date cannot be empty."
            });
        }

        if (validationErrors.Count > 0)
        {
            throw new ValidationException("Validation errors occured.") { Errors = validationErrors };
        }
    }
}
