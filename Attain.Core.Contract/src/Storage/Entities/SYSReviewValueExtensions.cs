/*
 * Maps a stored reusable review value onto its model.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class SYSReviewValueExtensions
    {
        public static ReviewValueModel ToModel(this SYSReviewValue value)
        {
            return new ReviewValueModel
            {
                Id = value.Id,
                Value = value.Value
            };
        }
    }
}
