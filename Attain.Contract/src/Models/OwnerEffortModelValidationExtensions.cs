/*
 * Checks an owner's effort range: both bounds or neither, each within 0 to 100 inclusive, and the
 * maximum not below the minimum, with all failures thrown together in one ValidationException.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Models;

public static class OwnerEffortModelValidationExtensions
{
    public static void Validate(this OwnerEffortModel source, int? maxPriority = null)
    {
        var validationErrors = new List<ValidationErrorModel>();

        // Setting only one bound fails; leaving both unset passes every check.
        if ((!source.MinEffort.HasValue && source.MaxEffort.HasValue) || (source.MinEffort.HasValue && !source.MaxEffort.HasValue))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.MaxEffort),
                Message = "Both minimum effort and maximum effort need to be defined."
            });
        }

        if (source.MinEffort.HasValue && (source.MinEffort.Value < 0 || source.MinEffort.Value > 100))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.MinEffort),
                Message = "Minimum effort value needs to be between 0 and 100."
            });
        }

        if (source.MaxEffort.HasValue && (source.MaxEffort.Value < 0 || source.MaxEffort.Value > 100))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.MaxEffort),
                Message = "Maximum effort value needs to be between 0 and 100."
            });
        }

        // The checks are independent, so Min 150 with Max 50 yields two errors (Min out of range,
        // Max below Min), while Min 50 with Max 150 yields only the Max range error.
        if (source.MinEffort.HasValue && source.MaxEffort.HasValue && source.MaxEffort.Value < source.MinEffort.Value)
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.MaxEffort),
                Message = "Maximum effort cannot be less than minimum."
            });
        }

        if (validationErrors.Count > 0)
        {
            throw new ValidationException("Validation errors occurred.") { Errors = validationErrors };
        }
    }
}
