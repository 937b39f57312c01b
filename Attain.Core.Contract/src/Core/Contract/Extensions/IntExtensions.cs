using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Extensions
{
    public static class IntExtensions
    {
        /// <summary>
        /// Turns nullable priority values into id and title pairs sorted by id, where null becomes
        /// id 0 titled "No priority set"; {3, null, 1} gives 0, 1, 3, and duplicates are kept.
        /// </summary>
        public static IdTitleModel[] GetPrioritiesFromValues(this ICollection<int?> source)
        {
            return source.Select(x => new IdTitleModel()
            {
                Id = x.GetValueOrDefault(),
                Title = x.HasValue ? x.ToString()! : "No priority set"
            }).OrderBy(x => x.Id).ToArray();
        }
    }
}
