/*
 * Picks an account-provisioning provider by its Type string from the registered providers, which
 * arrive as Lazy wrappers so that none is built before a lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Providers.Provisioning;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Configuration
{
    [Export(typeof(IUserProvisioningProviderFactory))]
    public class UserProvisioningProviderFactory : IUserProvisioningProviderFactory
    {
        readonly IEnumerable<IUserProvisioningProvider> _providers;
        readonly IEnumerable<Lazy<IUserProvisioningProvider>> _lazyProviders;
        public UserProvisioningProviderFactory(IEnumerable<Lazy<IUserProvisioningProvider>> lazyProviders)
        {
            _lazyProviders = lazyProviders;
        }

        public IUserProvisioningProvider Get(string type)
        {
            // Builds every provider, then returns the first whose Type matches exactly and
            // case-sensitively, or null when none does.
            return _lazyProviders.Select(lp => lp.Value).ToList().FirstOrDefault(p => p.Type == type);
        }
    }
}
