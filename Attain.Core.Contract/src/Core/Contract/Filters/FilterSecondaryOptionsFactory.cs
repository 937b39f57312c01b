/*
 * Collects every registered achievements and individuals secondary filter option, injected as Lazy
 * wrappers, and exposes them as sequences of resolved options. Each property is a deferred Select,
 * so enumerating it forces every Lazy's Value. Lazy keeps the first instance it creates, so later
 * enumerations return the same objects in the injected order.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Contract.Filters
{
    [Export]
    public class FilterSecondaryOptionsFactory
    {
        private readonly IEnumerable<System.Lazy<IFilterSecondaryAchievementsOption>> _lazyFilterSecondaryAchievementsOptions;
        private readonly IEnumerable<System.Lazy<IFilterSecondaryIndividualsOption>> _lazyFilterSecondaryIndividualsOptions;
        public IEnumerable<IFilterSecondaryAchievementsOption> FilterSecondaryAchievementsOptions => _lazyFilterSecondaryAchievementsOptions.Select(x => x.Value);
        public IEnumerable<IFilterSecondaryIndividualsOption> FilterSecondaryIndividualsOptions => _lazyFilterSecondaryIndividualsOptions.Select(x => x.Value);

        public FilterSecondaryOptionsFactory(IEnumerable<System.Lazy<IFilterSecondaryAchievementsOption>> lazyFilterSecondaryAchievementsOptions, IEnumerable<System.Lazy<IFilterSecondaryIndividualsOption>> lazyFilterSecondaryIndividualsOptions)
        {
            _lazyFilterSecondaryAchievementsOptions = lazyFilterSecondaryAchievementsOptions;
            _lazyFilterSecondaryIndividualsOptions = lazyFilterSecondaryIndividualsOptions;
        }
    }
}
