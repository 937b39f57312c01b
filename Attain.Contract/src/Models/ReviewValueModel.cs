/*
 * One review value: an id and its text.
 */
namespace Attain.Contract.Models
{
    public class ReviewValueModel
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }
}
