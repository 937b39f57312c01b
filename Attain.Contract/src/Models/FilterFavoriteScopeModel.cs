/*
 * Pairs one favorite scope with its own active and default flags.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class FilterFavoriteScopeModel
    {
        public FavoriteScope Scope { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
    }
}
