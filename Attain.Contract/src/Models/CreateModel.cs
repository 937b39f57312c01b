/*
 * Request to create an item of class type TData; Item is required, and AchId and IndId are
 * optional.
 */
namespace Attain.Contract.Models
{
    public class CreateModel<TData> where TData : class
    {
        public required TData Item { get; set; }

        public int? AchId { get; set; }
        public int? IndId { get; set; }
    }
}
