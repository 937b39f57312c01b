/*
 * Names a permission level and holds its integer mask.
 */
namespace Attain.Contract.Models
{
    public class PermissionLevelItemModel
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public int Mask { get; set; }
    }
}
