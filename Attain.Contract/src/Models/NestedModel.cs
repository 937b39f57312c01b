/*
 * Returns nested core items with two counts and the deepest level reached.
 */
namespace Attain.Contract.Models

{

    public class NestedModel
    {
        public IList<CoreItemNestedModel> Items { get; set; }
        public int Count { get; set; }
        public int CountAll { get; set; }
        public int MaxLevel { get; set; }
    }

}
