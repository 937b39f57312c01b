using Attain.Contract.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace Attain.Core.Contract.Misc
{
    /// <summary>
    /// Builds the data dictionary for the weekly ACH summary report email.
    /// </summary>
    public static class AchSummaryReportData
    {
        /// <summary>Status value for an account processed without error.</summary>
        public const string Generated = "Generated";

        /// <summary>Status value for an account processed with nothing to report.</summary>
        public const string Empty = "Empty";

        /// <summary>Status value for an account that failed to process.</summary>
        public const string Failed = "Failed";

        /// <summary>Shared en-US culture for all date, number, and duration formatting.</summary>
        private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Flattens an <see cref="AchSummaryReportModel"/> into the data dictionary consumed by the email template.
        /// </summary>
        /// <param name="report">The completed summary report to render; must not be null.</param>
        /// <param name="year">The year value passed through to the template.</param>
        /// <returns>
        /// A dictionary of template placeholders and values -- <c>Scope</c>, <c>StartedAt</c>, <c>FinishedAt</c>,
        /// <c>TotalTime</c>, <c>AccountsFound</c>, <c>Generated</c>, <c>Empty</c>, <c>Failed</c>, <c>Outcome</c>,
        /// <c>FailuresTable</c>, <c>AccountsTable</c>, and <c>Year</c> -- where the table placeholders carry
        /// pre-rendered HTML and the date/duration placeholders carry pre-formatted text.
        /// </returns>
        public static Dictionary<string, object> Build(AchSummaryReportModel report, int year)
        {
            ArgumentNullException.ThrowIfNull(report);

            var took = report.FinishedAt - report.StartedAt;
            var failures = report.Accounts.Where(a => a.Status == Failed).ToList();

            return new Dictionary<string, object>
            {
                ["Scope"] = $"{report.ScopeValue} ({Escape(report.ScopeName)})",
                ["StartedAt"] = Stamp(report.StartedAt),
                ["FinishedAt"] = Stamp(report.FinishedAt),
                ["TotalTime"] = Duration(took),
                ["AccountsFound"] = report.AccountsFound,
                ["Generated"] = report.Generated,
                ["Empty"] = report.Empty,
                ["Failed"] = report.Failed,
                ["Outcome"] = Outcome(report),
                ["FailuresTable"] = FailuresTable(failures),
                ["AccountsTable"] = AccountsTable(report.Accounts),
                ["Year"] = year
            };
        }

        /// <summary>
        /// Composes the one-line outcome summary shown atop the email, including which counts were nonzero.
        /// </summary>
        /// <param name="report">The summary report being rendered.</param>
        public static string Outcome(AchSummaryReportModel report)
        {
            if (report.AccountsFound == 0)
            {
                return $"No accounts matched scope {report.ScopeValue} ({report.ScopeName}); no weekly email was generated.";
            }

            var parts = new List<string> { $"{report.Generated} generated" };
            if (report.Empty > 0)
            {
                parts.Add($"{report.Empty} with nothing to report");
            }
            if (report.Failed > 0)
            {
                parts.Add($"{report.Failed} failed");
            }

            return $"{report.AccountsFound} accounts in scope {report.ScopeValue} ({report.ScopeName}): {string.Join(", ", parts)}.";
        }

        /// <summary>Formats a UTC timestamp for display in the email (<c>MMM dd, yyyy HH:mm:ss GMT</c>).</summary>
        private static string Stamp(DateTime utc)
        {
            return utc.ToString("MMM dd, yyyy HH:mm:ss", En) + " GMT";
        }

        /// <summary>Formats an elapsed span, in seconds below one minute and minutes thereafter.</summary>
        private static string Duration(TimeSpan span)
        {
            return span.TotalSeconds < 60
                ? span.TotalSeconds.ToString("0.#", En) + " sec"
                : span.TotalMinutes.ToString("0.#", En) + " min";
        }

        /// <summary>
        /// Renders the failed accounts as an HTML table; returns <c>&lt;i&gt;none&lt;/i&gt;</c> when empty.
        /// </summary>
        private static string FailuresTable(List<AchSummaryReportAccountModel> failures)
        {
            if (failures.Count == 0)
            {
                return "<i>none</i>";
            }

            var sb = new StringBuilder("<table class=\"spEtlTable\"><tr><th></th><th>Account</th><th>Individual</th><th>Error</th></tr>");
            var n = 1;
            foreach (var account in failures)
            {
                sb.Append($"<tr><td>{n++}</td><td>{Escape(account.Login)}</td><td>{account.IndividualId}</td><td style=\"color: red;\">{Escape(account.Error)}</td></tr>");
            }
            return sb.Append("</table>").ToString();
        }

        /// <summary>
        /// Renders every processed account as an HTML table with status-based styling; returns
        /// <c>&lt;i&gt;none&lt;/i&gt;</c> when empty.
        /// </summary>
        private static string AccountsTable(List<AchSummaryReportAccountModel> accounts)
        {
            if (accounts.Count == 0)
            {
                return "<i>none</i>";
            }

            var sb = new StringBuilder("<table class=\"spEtlTable\"><tr><th></th><th>Account</th><th>Individual</th><th>Outcome</th><th>Content</th></tr>");
            var n = 1;
            foreach (var account in accounts)
            {
                var style = account.Status == Failed ? " style=\"color: red;\"" : account.Status == Empty ? " class=\"spChangesGray\"" : string.Empty;
                var content = account.Status == Generated ? $"{account.ContentLength.ToString("N0", En)} chars" : string.Empty;
                sb.Append($"<tr><td>{n++}</td><td>{Escape(account.Login)}</td><td>{account.IndividualId}</td><td{style}>{Escape(account.Status)}</td><td>{content}</td></tr>");
            }
            return sb.Append("</table>").ToString();
        }

        /// <summary>HTML-encodes a value for safe inclusion in the rendered email, tolerating null as empty.</summary>
        private static string Escape(string value)
        {
            return WebUtility.HtmlEncode(value ?? string.Empty);
        }
    }
}
