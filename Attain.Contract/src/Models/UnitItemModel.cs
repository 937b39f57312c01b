/*
 * Describes a unit with an id, a title and an active flag.
 */
namespace Attain.Contract.Models
{
    public class UnitItemModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public bool Active { get; set; }

        #endregion Public Properties
    }
}
