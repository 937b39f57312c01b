/*
 * Checks an achievement item model and its deliverables, collecting every failure before throwing
 * one ValidationException that lists them all. Deliverable errors come from ValidateMany in
 * non-throwing mode, so they join the same list rather than being raised on their own.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    // Source: https://stackoverflow.com/a/7173316
    public static class AchItemModelValidationExtensions
    {
        public static void Validate(this AchItemModel source, int? maxPriority = null)
        {
            var errors = new List<ValidationErrorModel>();

            // Type must equal "ach" exactly and case-sensitively, so "ACH" fails.
            if (string.IsNullOrEmpty(source.Type) || source.Type != "ach")
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Type), Message = "Incorrect internal Type of the item." });
            }

            if (string.IsNullOrWhiteSpace(source.Title))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Title), Message = "Title is required." });
            }

            if (source.EndDate.HasValue && source.StartDate.HasValue && source.EndDate.Value < source.StartDate.Value)
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.EndDate), Message = "End Date cannot be earlier than Start Date." });
            }

            // The 0 to 100 range is checked only for items with a positive Id and a Complete value
            // set.
            if (source.Id > 0 && source.Complete.HasValue && (source.Complete < 0 || source.Complete > 100))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Complete), Message = "Complete value needs to be between 0 and 100." });
            }

            // With no maxPriority the priority is not checked. With maxPriority 5, a priority of 0
            // or 6 fails and 1 through 5 pass.
            if (maxPriority != null && (source.Priority > maxPriority || source.Priority < 1))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Priority), Message = $"Priority value needs to be between 1 and {maxPriority}." });
            }

            // Deliverables must be non-null here, since ValidateMany reads its Count.
            errors.AddRange(source.Deliverables.ValidateMany(false));

            if (errors.Count > 0)
            {
                throw new ValidationException("Validation errors occurred.") { Errors = errors };
            }
        }
    }
}
