/*
 * Builds the join rows that say which permissions each permission level grants. GetEntities reads
 * the stored levels and permissions by their Mask enum values, then emits one
 * SECPermissionLevelToPermission per pair, using their database ids. The constructor gives the
 * base class the PermissionLevelId and PermissionId pair as each item's key. The db context comes
 * from the base class. Nothing is written here; the rows are returned for the caller to store.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Storage.Seed
{
    /// <summary>
    /// Seeds the SECPermissionLevelToPermission entities
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class SECPermissionLevelToPermissionSeedDataProvider : SeedDataProviderWithContextBase<SECPermissionLevelToPermission, AttainDbContext>
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public SECPermissionLevelToPermissionSeedDataProvider() : base(e => new
        {
            e.PermissionLevelId,
            e.PermissionId
        })
        {
        }

        /// <summary>
        /// Returns a list of SECPermissionLevelToPermission entities to seed
        /// </summary>
        /// <returns></returns>
        public override IList<SeedItem<SECPermissionLevelToPermission>> GetEntities()
        {
            // FirstOrDefault returns null when a level is missing, and reading its Id below then
            // throws NullReferenceException, so all five level rows must exist before this runs.
            // Each line is a separate query.
            SECPermissionLevel full      = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Full);
            SECPermissionLevel approve   = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Approve);
            SECPermissionLevel link      = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Link);
            SECPermissionLevel view      = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.View);
            SECPermissionLevel contribute = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Contribute);

            // Permissions are looked up the same way by their Permission mask; they must already
            // be stored, and a missing one fails the same way at its first use below.
            SECPermission readPermission        = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Read);
            SECPermission updatePermission      = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Update);
            SECPermission linkUpPermission      = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.LinkUp);
            // LinkDown is granted only to the Full and Approve levels.
            SECPermission linkDownPermission    = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.LinkDown);
            // Approve is granted only to the Approve level.
            SECPermission approvePermission     = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Approve);
            // Contribute is granted only to the Contribute level.
            SECPermission contributePermission  = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Contribute);

            // Fifteen rows in all: Full gets Read, Update, LinkUp and LinkDown (4); Approve gets
            // those four plus Approve (5); Link gets Read and LinkUp (2); View gets Read (1);
            // Contribute gets Read, LinkUp and Contribute (3).
            return new List<SeedItem<SECPermissionLevelToPermission>>().New(new SECPermissionLevelToPermission()
                {PermissionLevelId = full.Id,    PermissionId = readPermission.Id      })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = full.Id,    PermissionId = updatePermission.Id     })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = full.Id,    PermissionId = linkUpPermission.Id})
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = full.Id,    PermissionId = linkDownPermission.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = readPermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = updatePermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = linkUpPermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = linkDownPermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = approvePermission.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = link.Id,    PermissionId = readPermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = link.Id,    PermissionId = linkUpPermission.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = view.Id,    PermissionId = readPermission.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = contribute.Id, PermissionId = readPermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = contribute.Id, PermissionId = linkUpPermission.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = contribute.Id, PermissionId = contributePermission.Id });
        }
    }
}
