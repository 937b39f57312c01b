/*
 * Note taken from an import row: title and content.
 */
namespace Attain.Contract.Models
{
    public class EtlNoteModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
    }
}
