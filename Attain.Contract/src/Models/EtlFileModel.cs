/*
 * File reference holding a link, a size, a data string and source ids.
 */
namespace Attain.Contract.Models
{
    public class EtlFileModel
    {
        public string Link { get; set; }
        public long Size { get; set; }
        public string Data { get; set; }
        public int[] SourceIds { get; set; }
    }
}
