/*
 * Checks an attachment before it is saved, gathering every problem and then throwing one
 * ValidationException that lists them all.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Models;

public static class AttachmentModelEx
{
    public static void Validate(this AttachmentModel source) {
        var errors = new List<ValidationErrorModel>();

        // Whitespace-only titles fail as well as empty ones.
        if(string.IsNullOrWhiteSpace(source.Title)) {
            errors.Add(new ValidationErrorModel {
                Source = nameof(AttachmentModel.Title),
                Message = "Title cannot be empty."
            });
        }

        // File data is required only for a new attachment (Id 0), so an existing one can be
        // updated without sending its data again.
        if(source.Id == 0 && string.IsNullOrWhiteSpace(source.Data))
        {
            errors.Add(new ValidationErrorModel
            {
                Source = nameof(AttachmentModel.Data),
                Message = "You did not attach any file."
            });
        }

        if(errors.Count > 0) {
            throw new ValidationException("Validation errors occured.") {
                Errors = errors
            };
        }
    }
}
