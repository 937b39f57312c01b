/*
 * Describes a template section with full and short titles and a Selected flag.
 */
namespace Attain.Contract.Models
{
    public class TemplateSectionModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string InternalRef { get; set; }

        public string Title { get; set; }

        public string ShortTitle { get; set; }

        public bool Selected { get; set; }

        #endregion Public Properties
    }
}
