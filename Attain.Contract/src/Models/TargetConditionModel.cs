/*
 * Describes a target condition option with an internal id, title, display order and default flag.
 */
namespace Attain.Contract.Models
{
    public class TargetConditionModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string InternalId { get; set; }

        public string Title { get; set; }

        public int Order { get; set; }

        public bool Default { get; set; }

        #endregion Public Properties
    }
}
