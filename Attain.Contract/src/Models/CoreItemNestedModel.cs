/*
 * Core item placed in a tree: adds depth level, parent info, direct parent count, expand and load
 * flags, a linked account, child items and range points.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class CoreItemNestedModel : CoreItemModel
    {
        public int Level { get; set; }
        public bool HasParent { get; set; }
        public int ParentId { get; set; }
        public int DirectParentsCount { get; set; }
        public bool Expanded { get; set; }
        public bool Loaded { get; set; }
        /// <summary>
        /// LinkedAccount, Children and RangePoints start as new empty objects, so tree-building
        /// code can add children or points without null checks.
        /// </summary>
        public AccountModel LinkedAccount { get; set; } = new AccountModel();
        public List<CoreItemNestedModel> Children { get; set; } = new List<CoreItemNestedModel>();
        public IList<FilterRangePointModel> RangePoints { get; set; } = new List<FilterRangePointModel>();
        [Obsolete("Use Status.Color")]
        public string StatusColor { get; set; }
        [Obsolete("Use HasChildren")]
        public int CountOfChildId { get; set; }
        public int HasChildren{ get; set; }
    }
}
