/*
 * One selectable filter option; Section ties it to its section and Order sets its place.
 */
namespace Attain.Contract.Models
{
    public class FilterSecondaryOptionModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Section { get; set; }
        public int Order { get; set; }
    }
}
