namespace Attain.Contract.Models
{
    /// <summary>
    /// internal use from monthlyReport CLI
    /// </summary>
    public class AchSummaryGeneratedModel
    {
        public required string Sender { get; set; }
        public string OverrideRecipientEmail { get; set; }
        public required string Content { get; set; }
    }
}
