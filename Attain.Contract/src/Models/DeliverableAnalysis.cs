/*
 * Shapes an analysis of a deliverable: the original text, an int rating, positive and negative
 * reasons, recommendations that each carry a reason, and a proposed change.
 * DeliverableAnalysisAIResponse wraps it under a property of the same name, so a deserialized
 * response needs a root object with one DeliverableAnalysis member.
 */
namespace Attain.Contract.Models
{
    public class AnalysisReasons
    {
        public string[] Positives { get; set; }
        public string[] Negatives { get; set; }
    }

    public class AnalysisRecommendation
    {
        public string Recommendation { get; set; }
        public string Reason { get; set; }
    }

    public class DeliverableAnalysis
    {
        public string OriginalDeliverable { get; set; }
        public int Rating { get; set; }
        public AnalysisReasons Reasons { get; set; }
        public AnalysisRecommendation[] Recommendations { get; set; }
        public string ProposedChange { get; set; }
    }

    public class DeliverableAnalysisAIResponse
    {
        public DeliverableAnalysis DeliverableAnalysis { get; set; }
    }

}
