namespace Attain.Contract.Models

{

    public class NoteItemModel
    {
        public int Id { get; set; }
        public string InternalId { get; set; } = null!;
        public string? Title { get; set; }
        public string? Text { get; set; }
        public TypItemModel? ItemType { get; set; }
        public TypItemModel? Type { get; set; }
        public bool Created { get; set; }
        public DateTime CreatedAt { get; set; }
        public string? CreatedBy { get; set; }
        public int? AchId { get; set; }
        public int? IndicatorId { get; set; }   // A reference to an indicator that might belong to an Organization instead of an Individual..
    }

}
