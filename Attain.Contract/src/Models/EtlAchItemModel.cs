/*
 * One parsed row of an item import: row index, title, level, description, end date, owner, parent
 * row and co-owners. It also holds indicators, notes, issues, status, supported rows, nullable
 * AchId and Order, and a Saved flag.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class EtlAchItemModel
    {
        public int RowIndex { get; set; }
        public string Title { get; set; }
        public int Level { get; set; }
        public string Description { get; set; }
        public DateTime? EndDate { get; set; }
        public int OwnerId { get; set; }
        public string OwnerName { get; set; }
        /// <summary>
        /// Refers to the parent by its RowIndex within the same import, not by AchId.
        /// </summary>
        public int ParentAchRowIndex { get; set; }
        /// <summary>
        /// Every list starts empty, so parsing code can append issues, notes, indicators or
        /// supported row indexes without null checks.
        /// </summary>
        public List<EtlOwnerModel> Coowners { get; set; } = new List<EtlOwnerModel>();
        public List<string> Issues { get; set; } = new List<string>();
        public List<EtlIndicatorItemModel> Indicators { get; set; } = new List<EtlIndicatorItemModel>();
        public List<EtlNoteModel> Notes { get; set; } = new List<EtlNoteModel>();
        public int? AchId { get; set; }
        public bool Saved { get; set; }
        public int? Order { get; set; }
        public int? StatusId { get; set; }
        public string StatusName { get; set; }
        /// <summary>
        /// Like ParentAchRowIndex, these entries refer to other rows by RowIndex.
        /// </summary>
        public List<int> SupportsAchRowIndexes { get; set; } = new List<int>();
    }
}
