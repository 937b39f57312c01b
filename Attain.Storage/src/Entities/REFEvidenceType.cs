/*
 * Defines a versioned reference entry for evidence types with an internal reference, a title, a
 * description and an active flag. Its history row copies these four values.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class REFEvidenceType: VersionableWithHistory<REFEvidenceTypeHistory>
    {
        public override int Id { get; set; }
        /// <summary>
        /// Defaulting to string.Empty means a new instance never holds null strings.
        /// </summary>
        public string InternalRef { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; }

        /// <summary>
        /// Id is not copied here.
        /// </summary>
        protected override void OnCreateHistory(REFEvidenceTypeHistory history)
        {
            history.InternalRef = InternalRef;
            history.Title = Title;
            history.Description = Description;
            history.Active = Active;
        }
    }

    public class REFEvidenceTypeHistory: History
    {
        public int Id { get; set; }
        /// <summary>
        /// The same string.Empty defaults as on the entity, so an unset history row holds empty
        /// text rather than null.
        /// </summary>
        public string InternalRef { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; }
        public override void SetRecordId(int id) => Id = id;
    }
}
