using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class CoreItemLinkTypeModel
    {
        public int Id { get; set; }

        [Obsolete("Use Id or InternalId instead")]
        public int LinkTypeId { get; set; }
        public int InternalId { get; set; }
        public string Title { get; set; }
        public string LinkedTitle { get; set; }
        /// <summary>
        /// Linking directions are:
        /// - WithLevel: Indicates a directional relationship where the linked entity maintains the same hierarchical level as the parent (e.g. parent is an aligned goal of the child)
        /// - IncreaseLevel: Indicates a directional relationship where the linked entity represents a higher level than the parent (e.g. child is a departmental initiative in parent department).
        /// - LowerLevel: Indicates a directional relationship where the child entity represents a higher level than the parent (e.g parent is a parent department of the child department.)
        /// </summary>
        public string LinkDirection { get; set; }
        public ICollection<int> SourceItemTypes { get; set; }
        public string TargetSubject { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
        public bool Available { get; set; } = true;
    }
}
