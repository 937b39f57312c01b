/*
 * Validates an individual item and gathers every failure into one ValidationException rather than
 * stopping at the first. The item must have Type "ind" and be castable to IndModel, and first and
 * last names are required. Login, password, identity and peer-view checks run only when
 * HasLinkedAccount is set. Password rules go through ValidatePassword, whose errors are merged
 * into the same list, and any exception during the checks becomes a generic error on Type.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Models;

public static class IndItemModelValidationExtensions
{
    public static void Validate(this IndItemModel source, int minPasswordLength = 0, bool enforcePasswordComplexity = false, IModelWithPasswordValidationExtensions.ValidationDelegate? checkPassPolicy = null)
    {
        var validationErrors = new List<ValidationErrorModel>();

        // Null, empty and any value other than "ind" all fail, but validation continues so further
        // errors are still reported.
        if (string.IsNullOrEmpty(source.Type) || source.Type != "ind")
        {
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Type),
                Message = $"Incorrect internal Type of the item."
            });
        }

        try
        {
            // A failed cast throws and skips every later check; the outer catch turns that into
            // the generic "could not be validated" error.
            var model = (IndModel)source;

            if (string.IsNullOrWhiteSpace(model.FirstName))
            {
                validationErrors.Add(new ValidationErrorModel
                {
                    Source = nameof(model.FirstName),
                    Message = "First Name is required."
                });
            }

            if (string.IsNullOrWhiteSpace(model.LastName))
            {
                validationErrors.Add(new ValidationErrorModel
                {
                    Source = nameof(model.LastName),
                    Message = "Last Name is required."
                });
            }

            if (model.HasLinkedAccount)
            {
                if (model.LinkedAccount == null || string.IsNullOrWhiteSpace(model.LinkedAccount.AccName))
                {
                    validationErrors.Add(new ValidationErrorModel
                    {
                        Source = nameof(model.LinkedAccount.AccName),
                        Message = "Login cannot be empty."
                    });
                }

                // A password is demanded only for a new account (AccId 0) that has no identity;
                // accounts with a nonzero AccId or an identity may leave it blank.
                if (model.LinkedAccount != null && model.LinkedAccount.AccId == 0 && string.IsNullOrEmpty(model.LinkedAccount.Identity) && string.IsNullOrWhiteSpace(model.LinkedAccount.AccPassword))
                {
                    validationErrors.Add(new ValidationErrorModel
                    {
                        Source = nameof(model.LinkedAccount.AccPassword),
                        Message = "Password cannot be empty."
                    });
                }
                // Password rules run only when a password was given; catching the
                // ValidationException merges its errors here instead of letting it escape with a
                // partial list.
                if (!string.IsNullOrWhiteSpace(model.LinkedAccount?.AccPassword))
                {
                    try
                    {
                        model.LinkedAccount!.ValidatePassword(model.LinkedAccount.AccId, minPasswordLength, enforcePasswordComplexity, checkPassPolicy);
                    }
                    catch (ValidationException ex)
                    {
                        validationErrors.AddRange(ex.Errors);
                    }
                }

                // Identity checks sit under HasLinkedAccount, so HasLinkedIdentity has no effect
                // without a linked account.
                if (model.HasLinkedIdentity)
                {
                    if (string.IsNullOrEmpty(model.LinkedAccount?.Identity?.Trim()))
                    {
                        validationErrors.Add(new ValidationErrorModel
                        {
                            Source = nameof(model.LinkedAccount.Identity),
                            Message = "Identity cannot be empty."
                        });
                    }

                    // The empty check trims, but this limit counts the untrimmed value, so
                    // surrounding spaces count toward the 400.
                    if (!string.IsNullOrEmpty(model.LinkedAccount?.Identity) && model.LinkedAccount!.Identity.Length > 400)
                    {
                        validationErrors.Add(new ValidationErrorModel
                        {
                            Source = nameof(model.LinkedAccount.Identity),
                            Message = "Identity cannot be longer than 400 chacters."
                        });
                    }
                }

                // Peer-view checks, like identity checks, run only under HasLinkedAccount.
                if (model.PeerViewAccess.On)
                {
                    if (!string.IsNullOrWhiteSpace(model.PeerViewAccess.Includes))
                    {
                        try
                        {
                            // Includes must be comma-separated integers with spaces stripped
                            // first, so "1, 2,3" parses, while "1,,2" or a trailing comma leaves
                            // an empty piece that int.Parse rejects. The parsed list is discarded;
                            // only parsability matters.
                            var _ = model.PeerViewAccess.Includes!.Replace(" ", "").Split(',').Select(x => int.Parse(x)).ToList();
                        }
                        catch
                        {
                            validationErrors.Add(new ValidationErrorModel
                            {
                                Source = nameof(model.PeerViewAccess.Includes),
                                Message = $"Invalid value of Includes field."
                            });
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(model.PeerViewAccess.Excludes))
                    {
                        try
                        {
                            // Excludes follows the same rule as Includes and reports its own
                            // error.
                            var _ = model.PeerViewAccess.Excludes!.Replace(" ", "").Split(',').Select(x => int.Parse(x)).ToList();
                        }
                        catch
                        {
                            validationErrors.Add(new ValidationErrorModel
                            {
                                Source = nameof(model.PeerViewAccess.Excludes),
                                Message = $"Invalid value of Excludes field."
                            });
                        }
                    }

                }
            }
        }
        catch
        {
            // Reached on any exception inside the try, including a failed cast; errors added
            // before the exception are kept alongside this one.
            validationErrors.Add(new ValidationErrorModel
            {
                Source = nameof(source.Type),
                Message = "The item could not be validated."
            });
        }

        if (validationErrors.Count > 0)
        {
            throw new ValidationException("Validation errors occurred.") { Errors = validationErrors };
        }
    }
}
