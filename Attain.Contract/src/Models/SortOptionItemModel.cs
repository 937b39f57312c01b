/*
 * Describes one sort option: its id, internal reference and title, its place in Order, flags for
 * built-in, active and default, a version, and the subject it belongs to.
 */
using System;

namespace Attain.Contract.Models
{
    public class SortOptionItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public int InternalRef { get; set; }

        public string Title { get; set; }

        public bool BuiltIn { get; set; }

        public int Order { get; set; }

        public bool Active { get; set; }

        public bool Default { get; set; }

        public int Version { get; set; }
        public int SubjectId { get; set; }
        public string SubjectTitle { get; set; }

        #endregion Public Properties
    }
}
