/*
 * Requires a hyperlink to have a non-blank title and URL, and reports both failures together in
 * one ValidationException when both are missing. Only the presence of non-whitespace text is
 * checked, not the URL's form.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    // Source: https://stackoverflow.com/a/7173316
    public static class HyperlinkItemModelValidationExtensions
    {
        public static void Validate(this HyperlinkItemModel source)
        {
            var errors = new List<ValidationErrorModel>();

            if (string.IsNullOrWhiteSpace(source.Title))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Title), Message = "Title cannot be empty." });
            }

            if (string.IsNullOrWhiteSpace(source.Url))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Url), Message = "Url cannot be empty." });
            }

            if (errors.Count > 0)
            {
                throw new ValidationException("Validation errors occurred.") { Errors = errors };
            }
        }
    }
}
