/*
 * Sorts matrix items into four positional lists, each matched to a level by the comments below,
 * beside level definitions and individuals. Every list may be null.
 */
namespace Attain.Contract.Models

{

    public class MatrixModel
    {
        public List<MatrixLevelModel>? Levels { get; set; }
        // Bottom - Level 1
        public List<MatrixItemModel>? LvlBottom { get; set; }
        // Left - Level 2
        public List<MatrixItemModel>? LvlLeft { get; set; }
        // Top - Level 3
        public List<MatrixItemModel>? LvlTop { get; set; }
        // Right - LevelX
        public List<MatrixItemModel>? LvlRight { get; set; }
        public List<MatrixItemModel>? Individuals { get; set; }

    }

}
