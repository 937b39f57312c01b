/*
 * Builds a lookup from action reference string to a lazily created handler, using the handlers
 * that were exported together with their reference metadata. Get resolves a single handler by its
 * reference. A handler is only constructed when its Value is first read, either through Get or
 * through the CommunicationActionHandlers property.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.Communication.Configuration
{
    [Export]
    public class CommunicationActionHandlerFactory
    {
        private IDictionary<string, LazyWithMeta<ICommunicationActionHandler, ICommunicationActionExport>> _lazyCommunicationActionHandlers;

                /// <summary>
                /// Enumerating this property forces creation of every registered handler, not just
                /// one.
                /// </summary>
                public IEnumerable<ICommunicationActionHandler> CommunicationActionHandlers { get { return _lazyCommunicationActionHandlers.Values.Select(x => x.Value); } }
        public CommunicationActionHandlerFactory(IEnumerable<LazyWithMeta<ICommunicationActionHandler, ICommunicationActionExport>> lazyServices)
        {
            _lazyCommunicationActionHandlers = new Dictionary<string, LazyWithMeta<ICommunicationActionHandler, ICommunicationActionExport>>();
            foreach (LazyWithMeta<ICommunicationActionHandler, ICommunicationActionExport> serviceCall in lazyServices)
            {
                var currentType = serviceCall.Metadata.ActionReference;
                // When two handlers share a reference, only the first one enumerated is kept, and
                // later ones are dropped without notice.
                if (!_lazyCommunicationActionHandlers.ContainsKey(currentType))
                {
                    _lazyCommunicationActionHandlers.Add(currentType, serviceCall);
                }
            }
        }
        public ICommunicationActionHandler Get(string actionRef)
        {
            // Throws KeyNotFoundException when no handler was exported under actionRef.
            return _lazyCommunicationActionHandlers[actionRef].Value;
        }
    }
}
