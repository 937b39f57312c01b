/*
 * Maps an achievement-to-individual link to the generic link model, with the individual as parent
 * and the achievement as child.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class CORAchToIndExtensions
    {
        public static CoreItemLinkModel ToCoreItemLinkModel(this CORAchToInd ach2ind)
        {
            if (ach2ind == null)
            {
                return null;
            }

            // Separation is 2 when RoleId is 4 or 5 and 1 for any other role. ParentId takes IndId
            // and ChildId takes AchId, the reverse of the order on the row.
            return new CoreItemLinkModel
            {
                ParentId = ach2ind.IndId,
                ChildId = ach2ind.AchId,
                ParentType = "ind",
                ChildType = "ach",
                LinkTypeId = ach2ind.LinkTypeId,
                Separation = ach2ind.RoleId == 5 || ach2ind.RoleId == 4
                    ? 2
                    : 1
            };
        }
    }
}
