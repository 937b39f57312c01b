/*
 * Converts an individual-to-individual link into the generic link model. It keeps the parent and
 * child ids, types both ends as "ind" and fixes Separation at 1. A null link yields null.
 */
using Attain.Contract.Models;
using System;

namespace Attain.Storage.Entities
{
    public static class CORIndToIndExtensions
    {

        /// <summary>
        /// Convert current model into corresponding CoreItemLinkModel
        /// </summary>
        public static CoreItemLinkModel ToCoreItemLinkModel(this CORIndToInd ind2ind)
        {
            if (ind2ind == null) return null;
            return new CoreItemLinkModel
            {
                ParentId = ind2ind.ParentId,
                ChildId = ind2ind.ChildId,
                ParentType = "ind",
                ChildType = "ind",
                LinkTypeId = ind2ind.LinkTypeId,
                Separation = 1
            };
        }
    }
}
