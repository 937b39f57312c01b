/*
 * A section of secondary (or planning) filter options: its title, order, whether it shows
 * expanded and with all options, and the options in it.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class FilterSecondarySectionModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        public bool Expanded { get; set; }
        public bool ShowAll { get; set; }
        public ICollection<FilterSecondaryOptionModel> Options { get; set; }
    }
}
