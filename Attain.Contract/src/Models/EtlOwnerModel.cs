/*
 * Owner reference with a numeric id and a name, used for co-owner entries.
 */
namespace Attain.Contract.Models
{
    public class EtlOwnerModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
