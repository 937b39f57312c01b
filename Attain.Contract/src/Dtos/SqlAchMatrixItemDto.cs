/*
 * Extends the inherited graphical item data with one settable Description string.
 */
namespace Attain.Contract.Dtos
{
    public class SqlAchMatrixItemDto : SqlAchGraphicalItemDto
    {
        public string Description { get; set; }

    }
}
