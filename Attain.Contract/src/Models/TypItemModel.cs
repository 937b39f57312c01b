/*
 * Describes an item type: its subject, flags and linking defaults, access modes for deliverables,
 * indicators and targets, and the ids of its statuses.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    using Attain.Contract.Enums;

    public class TypItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string InternalId { get; set; }

        public string Title { get; set; }

        public bool BuiltIn { get; set; }

        public bool Active { get; set; }

        public bool Default { get; set; }

        public int Order { get; set; }

        public string Type { get; set; }

        public int SubjectId { get; set; }

        public string SubjectTitle { get; set; }

        public string SubjectInternalRef { get; set; }

        public bool AutoLink { get; set; }

        public int DefaultLinkTypeId { get; set; }

        public int Version { get; set; }

        public bool ReqAgreeNote { get; set; }

        /// <summary>
        /// Null means no mask has been given.
        /// </summary>
        public TypeMask? TypeMask { get; set; }


        public AddItemAccessMode DeliverablesAccessMode { get; set; }
        public AddItemAccessMode IndicatorsAccessMode { get; set; }
        public AddItemAccessMode TargetsAccessMode { get; set; }
        public int LinkTypeCount { get; set; }

        /// <summary>
        /// Starts as an empty list through new(), so status ids can be added at once. It holds
        /// plain ints, not status models.
        /// </summary>
        public List<int> Statuses { get; set; } = new();


        #endregion Public Properties
    }
}
