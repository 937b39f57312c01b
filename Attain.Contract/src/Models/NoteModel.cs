/*
 * A note whose int AchId hides the base class's nullable AchId. The static type of the reference
 * decides which one is read.
 */
namespace Attain.Contract.Models

{

    public class NoteModel : NoteItemModel
    {
        public int AchId { get; set; }
    }

}
