/*
 * Plain data carrier for a site's organization title, database name and migration id, with no
 * behavior.
 */
namespace Attain.Contract.Models
{
    public class SiteInfoModel
    {
        #region Public Properties

        public string OrganizationTitle { get; set; }

        public string DatabaseName { get; set; }

        public string MigrationId { get; set; }

        #endregion Public Properties
    }
}
