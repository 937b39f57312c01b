/*
 * Deliverable with ids, a description, a conjunction, order, a unique id, creation time, targets
 * and an optional rating.
 */
using Attain.Contract.Enums;
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class DeliverableItemModel
    {
        public int Id { get; set; }
        public string InternalId { get; set; }
        public string Description { get; set; }
        public ConjunctionType Conjunction { get; set; }
        /// <summary>
        /// Gives an empty string for Unspecified; any other value gives the enum member's name in
        /// upper case.
        /// </summary>
        public string ConjunctionLabel =>
            this.Conjunction == ConjunctionType.Unspecified ? "" :
                this.Conjunction.ToString().ToUpper();
        public int Order { get; set; }
        public Guid UniqueId { get; set; }
        public DateTime CreatedAt { get; set; }
        public IList<TargetItemModel> Targets { get; set; }
        public int? Rating { get; set; }
        /// <summary>
        /// Targets starts as an empty list, so targets can be added directly after construction.
        /// </summary>
        public DeliverableItemModel()
        {
            this.Targets = new List<TargetItemModel>();
        }
    }
}
