/*
 * Maps suggestion kinds to lowercase hyphenated keys in two groups. One group covers gaps in an
 * item's own setup, such as a missing deliverable, and the other covers items a manager may need
 * to act on.
 */
namespace Attain.Contract
{
    public static class SuggestionConst
    {
        //V6
        public static string MissingFutureIndicator = "missing-future-indicator";
        public static string MissingIndicators = "missing-indicators";
        public static string MissingDeliverable = "missing-deliverable";

        //For Managers
        public static string NotSupporting = "not-supporting";
        public static string Orphan = "orphan";
        public static string OverdueSoon = "overdue-soon";
        public static string IndicatorOverdueSoon = "indicator-overdue-soon";
        public static string Abandoned = "abandoned";
        public static string LongPendingApproval = "long-pending-approval";

    }
}
