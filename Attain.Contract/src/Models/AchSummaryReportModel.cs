using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    /// <summary>
    /// Result of the "Generate Monthly Summary Reports" batch.
    /// </summary>
    public class AchSummaryReportModel
    {
        public string ScopeName { get; set; } = string.Empty;
        public int ScopeValue { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime FinishedAt { get; set; }
        public int AccountsFound { get; set; }
        public int Generated { get; set; }
        public int Empty { get; set; }
        public int Failed { get; set; }
        public List<AchSummaryReportAccountModel> Accounts { get; set; } = new();
    }

    public class AchSummaryReportAccountModel
    {
        /// <summary>Account identifier, or <c>0</c> when the row does not match any account, email row, or login row.</summary>
        public int AccId { get; set; }
        public string Login { get; set; }
        /// <summary>Individual identifier, or <c>0</c> when the individual could not be resolved.</summary>
        public int IndividualId { get; set; }
        public string Status { get; set; } = string.Empty;
        public int ContentLength { get; set; }
        public int? EventId { get; set; }
        public string Error { get; set; }
    }
}
