/*
 * Abstract base with the same base class, interfaces and constructor as MessagingCoreService, so
 * derived utility services receive identical messaging dependencies.
 */
using Attain.Core.Contract;
using Attain.Module.Messaging.Storage;

namespace Attain.Module.Messaging.Core
{
    public abstract class MessagingCoreUtilityService : AttainModuleService<MessagingDbContext>, IMessagingCoreUtilityService, IServiceWithCache
    {
        protected MessagingCoreUtilityService(MessagingCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }
    }
}
