/*
 * One side of the matrix view ("up", "lt", "dn", "rt") with the level it shows, its title and
 * whether it can be clicked.
 */
namespace Attain.Contract.Models
{
    public class MatrixLevelModel
    {
        public string Id { get; set; }
        public int Level { get; set; }
        public string Title { get; set; }
        public bool ClickActive { get; set; }
    }
}
