/*
 * Maps a stored support category onto its model (InternalRef is the model's InternalId).
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class REFSupportCategoryExtensions
    {
        public static SupportCategoryModel ToModel(this REFSupportCategory category)
        {
            return new SupportCategoryModel
            {
                Id = category.Id,
                Title = category.Title,
                InternalId = category.InternalRef,
            };
        }
    }
}
