/*
 * Links two indicators by id with Direction and Degree. Its LinkTypeId, unlike the one on
 * achievement-to-indicator links, is not nullable.
 */
namespace Attain.Contract.Sync
{
    public class IndToIndItemModel
    {
        public int Ind1Id { get; set; }
        public int Ind2Id { get; set; }
        public int Direction { get; set; }
        public int Degree { get; set; }

        public int LinkTypeId { get; set; }
    }
}
