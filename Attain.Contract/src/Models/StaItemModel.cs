/*
 * Describes a status entry with display, ordering and subject fields, and defines equality by Id
 * once the Id is positive.
 */
using System.Diagnostics;

namespace Attain.Contract.Models
{
    using Attain.Contract.Enums;

    [DebuggerDisplay("ID:{Id}(#{InternalRef}), {Title}")]
    public class StaItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string InternalRef { get; set; }

        public string Title { get; set; }

        public string Color { get; set; }

        public bool Active { get; set; }

        public bool Achieved { get; set; }

        public bool Enabled { get; set; }

        public int Order { get; set; }

        public bool Default { get; set; }

        public int SubjectId { get; set; }
        public string SubjectTitle { get; set; }

        public string SubjectInternalRef { get; set; }

        public bool ReqAgreeNote { get; set; }
        public StatusRequires Requires { get; set; }

        #endregion Public Properties

        #region [ System.Object required implements ]

        /// <summary>
        /// Two instances with positive Ids are equal when the Ids match, for example both Id 7 with
        /// different titles. If either Id is 0 or less, only the same reference counts as equal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is StaItemModel && ((StaItemModel)obj).Id > 0 && Id > 0 ? Id.Equals(((StaItemModel)obj).Id) : base.Equals(obj);

        /// <summary>
        /// Hashing follows the same split as Equals, so an item's Id must not change while it sits
        /// in a hash set or dictionary.
        /// </summary>
        public override int GetHashCode() => Id > 0 ? Id.GetHashCode() : base.GetHashCode();

        #endregion [ System.Object required implements ]
    }
}
