/*
 * Reads a short summary of the deployment for the admin panel: the title of the organization row
 * with the lowest Id, the name of the database the context's connection points to, and the last
 * migration in the applied list. A feature check runs before any query.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin
{
	[ServiceExport(typeof(ISiteInfoAdminService), typeof(IAdminService), DependencyScope.Scoped)]
	public class SiteInfoAdminService : AdminService, ISiteInfoAdminService
	{
		private static readonly FeatureType[] SiteSettingsFeatures =
		{
			FeatureType.SiteSettingsEnabled
		};

		private readonly AttainDbContext _db;

		public SiteInfoAdminService(
			CoreDependencies coreDependencies,
			AttainDbContext db)
			: base(coreDependencies)
		{
			_db = db;
		}

		[LogBefore("get site info")]
		public async Task<SiteInfoModel> GetSiteInfoAsync(CancellationToken cancellationToken)
		{
			// Holding any of the site settings permissions reads the panel.
			var any = SiteSettingsFeatures.Any(f => AccountContext.Service.HasFeature((int)f));
			// When no listed feature is held, the outcome is left to ValidateFeature on
			// SiteSettingsEnabled.
			if (!any)
			{
				AccountContext.Service.ValidateFeature((int)FeatureType.SiteSettingsEnabled);
			}

			// Ordering by Id picks the same organization on every call; with no rows the title is
			// null.
			var organizationTitle = await _db.Set<Storage.Entities.COROrg>()
											.AsNoTracking()
											.OrderBy(o => o.Id)
											.Select(o => o.Title)
											.FirstOrDefaultAsync(cancellationToken);

			// MigrationId is the last applied id, or null when none has been applied.
			var migrationsApplied = await _db.Database.GetAppliedMigrationsAsync(cancellationToken);

			return new SiteInfoModel
			{
				OrganizationTitle = organizationTitle,
				DatabaseName = _db.Database.GetDbConnection().Database,
				MigrationId = migrationsApplied.LastOrDefault()
			};
		}
	}
}
