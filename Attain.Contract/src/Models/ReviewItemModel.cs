/*
 * One value given to a review field on an achievement (stored as JSON on the achievement): the
 * field's id, internal reference, title and type, and the value.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class ReviewItemModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public ReviewFieldType Type { get; set; }
        public string Value { get; set; }
    }
}
