/*
 * Indicator sync data that adds nothing to the base, whose initializers already create the empty
 * link lists.
 */
namespace Attain.Contract.Sync
{
    public class IndDataModel : CoreItemDataModel
    {
        public IndDataModel() : base() { }
    }
}
