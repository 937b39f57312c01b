/*
 * Maps a stored review field onto its model, with its values when they are loaded. Fields read
 * from the database are not static (the static ones are made in code).
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class SYSReviewFieldExtensions
    {
        public static ReviewFieldModel ToModel(this SYSReviewField field)
        {
            return new ReviewFieldModel
            {
                Id = field.Id,
                InternalRef = field.InternalRef,
                Title = field.Title,
                Type = field.Type,
                Active = field.Active,
                Target = field.Target,
                Reusable = field.Reusable,
                Order = field.Order,
                Static = false,
                Values = field.Values?.Select(v => v.ToModel()).ToList() ?? new List<ReviewValueModel>()
            };
        }
    }
}
