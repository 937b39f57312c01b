/*
 * Abstract base for messaging services: subclasses pass the shared dependency bundle up and
 * inherit module behaviour tied to MessagingDbContext.
 */
using Attain.Core.Contract;
using Attain.Module.Messaging.Storage;

namespace Attain.Module.Messaging.Core
{
    public abstract class MessagingCoreService : AttainModuleService<MessagingDbContext>, IMessagingCoreUtilityService, IServiceWithCache
    {
        protected MessagingCoreService(MessagingCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }
    }
}
