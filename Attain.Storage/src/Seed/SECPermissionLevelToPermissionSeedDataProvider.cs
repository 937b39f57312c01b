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
            SECPermissionLevel full      = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Full);
            SECPermissionLevel approve   = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Approve);
            SECPermissionLevel link      = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Link);
            SECPermissionLevel view      = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.View);
            SECPermissionLevel contribute = db.Set<SECPermissionLevel>().FirstOrDefault(x => x.Mask == PermissionLevel.Contribute);

            SECPermission achievementView       = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Read);
            SECPermission achievementAdd        = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Update);
            SECPermission achievementAutoNumber = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.LinkUp);
            SECPermission achievementAssign     = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.LinkDown);
            SECPermission achievementPublish    = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Approve);
            SECPermission achievementConfidential    = db.Set<SECPermission>().FirstOrDefault(x => x.Mask == Permission.Contribute);

            return new List<SeedItem<SECPermissionLevelToPermission>>().New(new SECPermissionLevelToPermission()
                {PermissionLevelId = full.Id,    PermissionId = achievementView.Id      })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = full.Id,    PermissionId = achievementAdd.Id     })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = full.Id,    PermissionId = achievementAutoNumber.Id})
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = full.Id,    PermissionId = achievementAssign.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = achievementView.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = achievementAdd.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = achievementAutoNumber.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = achievementAssign.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = approve.Id, PermissionId = achievementPublish.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = link.Id,    PermissionId = achievementView.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = link.Id,    PermissionId = achievementAutoNumber.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = view.Id,    PermissionId = achievementView.Id })

              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = contribute.Id, PermissionId = achievementView.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = contribute.Id, PermissionId = achievementAutoNumber.Id })
              .New(new SECPermissionLevelToPermission()
                { PermissionLevelId = contribute.Id, PermissionId = achievementConfidential.Id });
        }
    }
}
