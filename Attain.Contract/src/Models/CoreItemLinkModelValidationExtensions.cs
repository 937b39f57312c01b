/*
 * Checks the effort bounds on an item link and throws one ValidationException listing all
 * failures. The rules apply only when primaryRole is true and at least one of MinEffort and
 * MaxEffort is set; otherwise nothing is checked.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    // Source: https://stackoverflow.com/a/7173316
    public static class CoreItemLinkModelValidationExtensions
    {
        public static void Validate(this CoreItemLinkModel source, bool primaryRole)
        {
            var errors = new List<ValidationErrorModel>();

            if (primaryRole)
            {
                if (source.MinEffort != null || source.MaxEffort != null)
                {
                    if ((source.MinEffort ?? 0) == 0)
                    {
                        errors.Add(new ValidationErrorModel { Source = nameof(source.MinEffort), Message = "Effort Min should be greater than 0." });
                    }
                    if ((source.MaxEffort ?? 0) == 0)
                    {
                        errors.Add(new ValidationErrorModel { Source = nameof(source.MaxEffort), Message = "Effort Max should be greater than 0." });
                    }
                    // A missing bound also fails this order check. Min null with Max 5 compares
                    // int.MaxValue > 5, and Min 3 with Max null compares 3 > 0, so either case
                    // adds this message too. Min 5 with Max 3 adds only this one.
                    if ((source.MinEffort ?? int.MaxValue) > (source.MaxEffort ?? 0))
                    {
                        errors.Add(new ValidationErrorModel { Source = nameof(source.MaxEffort), Message = "Effort Max cannot be lower than Effort Min." });
                    }
                }
            }

            if (errors.Count > 0)
            {
                throw new ValidationException("Validation errors occured.") { Errors = errors };
            }
        }
    }
}
