/*
 * Raised when a model fails validation; Errors lists each failing field with its message (and its
 * index when the model was one of a list). The API answers it with 400 and the errors.
 */
using System.Collections.Generic;
using Attain.Contract.Models;

namespace Attain
{
    public class ValidationException : AttainException
    {
        public ValidationException(string message)
            : base(message)
        {
        }

        public IList<ValidationErrorModel> Errors { get; set; }
    }
}
