/*
 * Describes a template made of sections.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class TemplateModel
    {
        #region Public Properties

        public int Id { get; set; }

        public string InternalRef { get; set; }

        public string Title { get; set; }

        public ICollection<TemplateSectionModel> Sections { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Creating the list here means a new template reports zero sections rather than null.
        /// </summary>
        public TemplateModel()
        {
            Sections = new List<TemplateSectionModel>();
        }

        #endregion Public Constructors
    }
}
