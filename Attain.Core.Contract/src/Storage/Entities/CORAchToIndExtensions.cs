/*
 * Turns an Ach-to-individual link record into the generic link model, with the individual as
 * parent and the Ach as child. A null link yields null.
 */
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities
{
    public static class CORAchToIndExtensions
    {
        /// <summary>
        /// Convert current model into corresponding CoreItemLinkModel
        /// </summary>
        public static CoreItemLinkModel ToCoreItemLinkModel(this CORAchToInd ach2ind)
        {
            if (ach2ind == null) return null;
            // Separation is 2 when RoleId is 4 or 5 and 1 for every other role, e.g. RoleId 3
            // gives 1.
            return new CoreItemLinkModel
            {
                ParentId = ach2ind.IndId,
                ChildId = ach2ind.AchId,
                ParentType = "ind",
                ChildType = "ach",
                LinkTypeId = ach2ind.LinkTypeId,
                Separation = (ach2ind.RoleId == 5 || ach2ind.RoleId == 4) ? 2 : 1
            };
        }
    }
}
