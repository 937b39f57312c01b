/*
 * Checks a model's password against optional rules and reports all failures together. Each failed
 * check adds an error tagged with the model's PropertyName, and one ValidationException carrying
 * the list is thrown at the end; nothing is thrown when the list is empty. The delegate lets a
 * caller add an account-specific policy that returns false and a message.
 */
using Attain.Contract.Exceptions;
using System.Text.RegularExpressions;

namespace Attain.Contract.Models;

public static class IModelWithPasswordValidationExtensions
{
    public delegate bool ValidationDelegate(int accId, string value, out string message);

    public static void ValidatePassword(this IModelWithPassword source, int accountId, int minPasswordLength = 0, bool enforcePasswordComplexity = false, ValidationDelegate? checkPassPolicy = null)
    {
        var validationErrors = new List<ValidationErrorModel>();

        if (string.IsNullOrWhiteSpace(source.Password))
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = source.PropertyName!,
                Message = "The password is empty."
            });
        }

        // A zero minimum disables this check, and a null password counts as length 0, so with a
        // minimum of 8 an empty password gets this error and the empty one.
        if (minPasswordLength > 0 && (source.Password?.Length ?? 0) < minPasswordLength)
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = source.PropertyName!,
                Message = $"The password should be minimum {minPasswordLength} characters."
            });
        }

        if (enforcePasswordComplexity)
        {
            // All three groups must match: a digit, a lowercase plus uppercase pair, and a listed
            // special character. "abcDEF1!" scores 3 and passes; "abcdef1!" has no uppercase and
            // scores 2.
            int match = 0;
            var value = source.Password ?? string.Empty;

            if (Regex.Match(value, @"(\d+)").Success) match++;
            if (Regex.Match(value, @"([a-z])").Success &&
                Regex.Match(value, @"([A-Z])").Success) match++;
            if (Regex.Match(value, @"([!,@,#,$,%,^,&,*,?,_,~,\-,£,(,)])").Success) match++;
            if (match < 3)
                validationErrors.Add(new ValidationErrorModel
                {
                    Source = source.PropertyName!,
                    Message = "The password should contain at least one character of the following types: lowercase letter, uppercase letter, digit, and special chracter."
                });
        }

        if (checkPassPolicy != null)
            if (!checkPassPolicy(accountId, source.Password!, out var msg))
                validationErrors.Add(new ValidationErrorModel
                {
                    Source = source.PropertyName!,
                    Message = msg
                });

        if (validationErrors.Count > 0)
            throw new ValidationException("Validation errors occured.") { Errors = validationErrors };
    }
}
