/*
 * Maps an individual-to-individual link row to the generic link model with both ends typed "ind",
 * copying the parent, child and link type ids with a separation of 1; a null row maps to null.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class CORIndToIndExtensions
    {
        public static CoreItemLinkModel ToCoreItemLinkModel(this CORIndToInd ind2ind)
        {
            if (ind2ind == null)
            {
                return null;
            }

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
