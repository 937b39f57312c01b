/*
 * Rejects a note whose Text is null, empty or whitespace by throwing a ValidationException with a
 * single error on Text; otherwise it returns without doing anything.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Models;

public static class NoteItemModelValidationExtensions
{
    public static void Validate(this NoteItemModel source)
    {
        var validationErrors = new List<ValidationErrorModel>();

        if (string.IsNullOrWhiteSpace(source.Text))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Text),
                Message = "Note cannot be empty."
            });
        }

        if (validationErrors.Count > 0)
        {
            throw new ValidationException("Validation errors occurred.") { Errors = validationErrors };
        }
    }
}
