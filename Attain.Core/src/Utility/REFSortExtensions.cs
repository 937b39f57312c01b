/*
 * Maps a stored sort option onto its list model, copying each field as it stands.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class REFSortExtensions
    {
        /// <summary>
        /// SubjectTitle stays null when the Subject navigation is not loaded, while SubjectId is
        /// still copied.
        /// </summary>
        public static SortOptionItemModel ToItemModel(this REFSort sort)
            => new SortOptionItemModel
            {
                Id = sort.Id,
                InternalRef = sort.InternalRef,
                Title = sort.Title,
                Order = sort.Order,
                Active = sort.Active,
                Default = sort.Default,
                SubjectId = sort.SubjectId,
                SubjectTitle = sort.Subject?.Title,
            };
    }
}
