/*
 * Holds a type id with an Ind direction and degree, both plain ints.
 */
namespace Attain.Contract.Models
{
    public class SecTypeItem
    {
        public int TypeId { get; set; }
        public int IndDirection { get; set; }
        public int IndDegree { get; set; }
    }
}
