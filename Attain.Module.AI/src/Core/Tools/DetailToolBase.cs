/*
 * Shared base of the "detail" chat tools, which expand a handful of records the model names by id
 * (get_achievement_detail, get_individual_detail). It keeps the service root, holds per-record caps
 * to their ceilings, trims requested achievement ids to those the user may access, and shapes the
 * link and attachment entries that both tools list, so the two replies use the same keys. The
 * reply envelope pages the requested records, not a skip argument, so the partial-result hint
 * points at the ids left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Dtos;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

public abstract class DetailToolBase : ChatToolBase
{
    private readonly IUtilityServices _utilityServices;

    protected DetailToolBase(ILog log, IUtilityServices utilityServices) : base(log)
    {
        _utilityServices = utilityServices ?? throw new ArgumentNullException(nameof(utilityServices));
    }

    /// <summary>Each detail tool names its own per-record depth parameters.</summary>
    protected abstract override string OversizedItemHint { get; }

    /// <summary>One item is one whole requested record, so the rest is asked for by id.</summary>
    protected override string PartialResultPagingHint(int nextSkip) =>
        "To get the rest, call this tool again with the requested ids that are not in this result.";

    /// <summary>A positive request held to <paramref name="max"/>; none, zero or negative takes the default.</summary>
    protected static int ResolveCap(int? requested, int defaultValue, int max) =>
        requested.HasValue && requested.Value > 0 ? Math.Min(requested.Value, max) : defaultValue;

    /// <summary>
    /// The achievements among <paramref name="ids"/> that the user may access, in the grounding
    /// workspace first and then in any workspace.
    /// </summary>
    protected List<SqlAchItemDto> TrimToAccessibleAchievements(int[] ids)
    {
        var filter = new FilterModel
        {
            WorkspaceId = GroundingWorkspaceId ?? 0,
            Statuses = _utilityServices.Filters.GetCachedStatuses(),
            RangePoints = _utilityServices.Filters.GetRangePoints(true),
            Deleted = false,
            StartDate = DateTime.MinValue,
            EndDate = DateTime.MaxValue,
            InactiveIndividuals = true,
            LinkedAchievementsIds = ids,
        };

        // Grounding workspace first, so its records win any id overlap with the other workspaces.
        var accessible = _utilityServices.Security.AchListQuery(out _, filter, 0, int.MaxValue, true).ToList();
        if (GroundingWorkspaceId.GetValueOrDefault() > 0)
        {
            filter.WorkspaceId = 0;
            var accessibleFromAnyWorkspace = _utilityServices.Security.AchListQuery(out _, filter, 0, int.MaxValue, true).ToList();
            accessible = accessible.UnionBy(accessibleFromAnyWorkspace, a => a.Id).ToList();
        }
        return accessible;
    }

    /// <summary>Shapes one attachment of a batch page into its listing entry.</summary>
    protected static AttachmentItem ToAttachmentItem(AttachmentInfoItemModel attachment) => new()
    {
        Title = attachment.Title,
        Type = attachment.Type,
        FileType = attachment.FileType,
        SizeBytes = attachment.SizeBytes,
        Url = attachment.Url,
        UploadedBy = attachment.UploadedBy,
        UploadedAt = attachment.UploadedAt != default ? attachment.UploadedAt.ToString("yyyy-MM-dd HH:mm") : null,
        Source = string.IsNullOrEmpty(attachment.Source) ? null : attachment.Source,
    };

    /// <summary>One file, SharePoint file or hyperlink; absent values are left out of the JSON.</summary>
    protected sealed class AttachmentItem
    {
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("fileType", NullValueHandling = NullValueHandling.Ignore)] public string FileType { get; set; }
        [JsonProperty("sizeBytes", NullValueHandling = NullValueHandling.Ignore)] public long? SizeBytes { get; set; }
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)] public string Url { get; set; }
        [JsonProperty("uploadedBy")] public string UploadedBy { get; set; }
        [JsonProperty("uploadedAt")] public string UploadedAt { get; set; }
        [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)] public string Source { get; set; }
    }

    /// <summary>One linked individual; <see cref="Inactive"/> is true or absent.</summary>
    protected sealed class LinkedIndividualItem
    {
        [JsonProperty("indId")] public int IndId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("linkType")] public string LinkType { get; set; }
        [JsonProperty("inactive", NullValueHandling = NullValueHandling.Ignore)] public bool? Inactive { get; set; }
    }

    /// <summary>
    /// One linked achievement. An individual's links carry the link's <see cref="Role"/>, an
    /// achievement's links the <see cref="Side"/>; the one not set is left out.
    /// </summary>
    protected sealed class LinkedAchievementItem
    {
        [JsonProperty("achievementId")] public int AchievementId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("linkType", NullValueHandling = NullValueHandling.Ignore)] public string LinkType { get; set; }
        [JsonProperty("role", NullValueHandling = NullValueHandling.Ignore)] public string Role { get; set; }
        [JsonProperty("side", NullValueHandling = NullValueHandling.Ignore)] public string Side { get; set; }
    }

    /// <summary>One linked organization.</summary>
    protected sealed class LinkedOrgItem
    {
        [JsonProperty("orgId")] public int OrgId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
    }
}
