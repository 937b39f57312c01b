/*
 * Describes a review field with a reference, title, integer type, target, order, flags and its
 * values.
 */
namespace Attain.Contract.Models
{
    public class ReviewFieldModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        public bool Active { get; set; }
        public string Target { get; set; }
        public bool Reusable { get; set; }
        public int Order { get; set; }
        public bool Static { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until set.
        /// </summary>
        public ICollection<ReviewValueModel> Values { get; set; }
    }
}
