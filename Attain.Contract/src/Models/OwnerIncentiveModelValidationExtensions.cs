/*
 * Rejects a negative incentive with one ValidationException; a null incentive and zero both pass.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Models;

public static class OwnerIncentiveModelValidationExtensions
{
    public static void Validate(this OwnerIncentiveModel source, int? maxPriority = null)
    {
        var validationErrors = new List<ValidationErrorModel>();

        // Only the lower bound is checked; there is no upper limit, so any non-negative value is
        // accepted.
        if (source.Incentive.HasValue && source.Incentive.Value < 0)
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Incentive),
                Message = "Incentive value must be greater than 0."
            });
        }

        if (validationErrors.Count > 0)
        {
            throw new ValidationException("Validation errors occurred.") { Errors = validationErrors };
        }
    }
}
