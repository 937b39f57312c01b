/*
 * Checks a new-password request and gathers every failed rule into a list instead of stopping at
 * the first one. If any rule failed, it throws a single ValidationException carrying the whole
 * list; otherwise it returns with nothing. UseEmail picks the required credential: the email when
 * true, the old password when false.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    // Source: https://stackoverflow.com/a/7173316
    public static class AccountNewPasswordModelValidationExtensions
    {
        public static void Validate(this AccountNewPasswordModel source, IAccountContextService acc = null,int? expAccId = null)
        {
            var errors = new List<ValidationErrorModel>();

            // A blank Guid and one that Guid.TryParse rejects get the same message, so callers
            // cannot tell the two cases apart.
            if (string.IsNullOrWhiteSpace(source.Guid))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Guid), Message = "Invalid request." });
            }
            else
            {
                if (!Guid.TryParse(source.Guid, out _))
                {
                    errors.Add(new ValidationErrorModel { Source = nameof(source.Guid), Message = "Invalid request." });
                }
            }

            if (source.UseEmail && string.IsNullOrWhiteSpace(source.Email))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.Email), Message = "The email is empty." });
            }
            // IsNullOrEmpty here, unlike the other checks, lets a whitespace-only old password
            // through.
            if(!source.UseEmail && string.IsNullOrEmpty(source.OldPassword))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.OldPassword), Message = "The old password is empty." });
            }
            if (string.IsNullOrWhiteSpace(source.NewPassword))
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.NewPassword), Message = "The new password is empty." });
            }
            // This is plain string equality, so a confirmation of "abc " against a new password of
            // "abc" fails. Two nulls match, but a null new password has already been reported
            // above.
            if (source.ConfirmPassword != source.NewPassword)
            {
                errors.Add(new ValidationErrorModel { Source = nameof(source.ConfirmPassword), Message = "The password confirmation does not match." });
            }

            if (errors.Count > 0)
            {
                throw new ValidationException("Validation errors occurred.") { Errors = errors };
            }
        }
    }
}
