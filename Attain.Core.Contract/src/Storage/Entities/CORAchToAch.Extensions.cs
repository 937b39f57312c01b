/*
 * Maps an achievement-to-achievement link row to the generic link model, tagging both ends as
 * "ach" with a separation of 1 and copying the parent, child and link type ids; a null row maps to
 * null.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class CORAchToAchExtensions
    {
        public static CoreItemLinkModel ToCoreItemLinkModel(this CORAchToAch ach2ach)
        {
            if (ach2ach == null)
            {
                return null;
            }

            return new CoreItemLinkModel
            {
                ParentId = ach2ach.ParentId,
                ChildId = ach2ach.ChildId,
                ParentType = "ach",
                ChildType = "ach",
                LinkTypeId = ach2ach.LinkTypeId,
                Separation = 1
            };
        }
    }
}
