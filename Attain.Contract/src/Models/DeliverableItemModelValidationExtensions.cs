/*
 * Validates deliverables one at a time or as a list, checking that each has a description and
 * running each target's own Validate. Target failures are caught as ValidationException and their
 * errors merged, so one bad target does not hide the others. Validate throws whenever errors
 * exist, while ValidateMany can instead return the list so a caller can fold it into a wider
 * result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Attain.Contract.Models
{
    // Source: https://stackoverflow.com/a/7173316
    public static class DeliverableItemModelValidationExtensions
    {
        public static void Validate(this DeliverableItemModel source)
        {
            var errors = new List<ValidationErrorModel>();

            if (string.IsNullOrWhiteSpace(source.Description))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Description), Message = "Deliverable cannot be empty." });
            }

            // Targets must be non-null; an empty collection adds nothing.
            foreach (var target in source.Targets)
            {
                try
                {
                    target.Validate();
                }
                catch (ValidationException ex)
                {
                    errors.AddRange(ex.Errors);
                }
            }

            if (errors.Count > 0)
            {
                throw new ValidationException("Validation errors occurred.") { Errors = errors };
            }
        }

        public static List<ValidationErrorModel> ValidateMany(this IList<DeliverableItemModel> source, bool throwException = true)
        {
            var errors = new List<ValidationErrorModel>();

            // A list holding exactly one deliverable with no description and no targets counts as
            // a blank row and passes with no errors.
            if (source.Count == 1 && string.IsNullOrWhiteSpace(source.First().Description) && source.First().Targets.Count == 0)
            {
                return errors;
            }

            for (int i = 0; i < source.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(source[i].Description))
                {
                    // Index records the position in the list, so Index 2 points to the third
                    // deliverable. Target errors keep whatever Index their own validation set.
                    errors.Add(new ValidationErrorModel { Source = nameof(DeliverableItemModel.Description), Index = i, Message = "Deliverable cannot be empty." });
                }

                foreach (var target in source[i].Targets)
                {
                    try
                    {
                        target.Validate();
                    }
                    catch (ValidationException ex)
                    {
                        errors.AddRange(ex.Errors);
                    }
                }
            }

            // With throwException false, the errors are returned instead of thrown. An empty input
            // returns an empty list.
            if (throwException && errors.Count > 0)
            {
                throw new ValidationException("Validation errors occurred.") { Errors = errors };
            }

            return errors;
        }
    }
}
