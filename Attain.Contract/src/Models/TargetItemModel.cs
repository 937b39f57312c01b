/*
 * Describes a target with a label, a raw Value with its FormattedValue text, and its item type and
 * condition. UniqueId is a Guid that stays Guid.Empty until set.
 */
using System;

namespace Attain.Contract.Models
{
    public class TargetItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string InternalId { get; set; }

        public string Label { get; set; }

        public string Value { get; set; }

        public string FormattedValue { get; set; }

        public TypItemModel ItemType { get; set; }

        public TargetConditionModel Condition { get; set; }

        /// <summary>
        /// To identify a link before saving.
        /// </summary>
        public Guid UniqueId { get; set; }

        #endregion Public Properties
    }
}
