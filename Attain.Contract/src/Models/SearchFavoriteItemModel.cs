/*
 * Describes a saved search favorite: its identity and labels, a timeline and a status favorite,
 * status and achievement type filters, an include option, a focal range and individual, secondary
 * filter ids, ordering, and Active and Default flags for each view.
 */
using System.Diagnostics;

namespace Attain.Contract.Models;

/// <summary>
/// The debugger shows Id, InternalId and Smart. The class is marked obsolete, so every use gives a
/// compiler warning.
/// </summary>
[DebuggerDisplay("Id={Id}, IntId={InternalId}, Smart={Smart}")]
[Obsolete("Use Filter* Models when it's not needed anymore.")]
public class SearchFavoriteItemModel
{
    public int Id { get; set; }
    public string InternalId { get; set; }
    public string Title { get; set; }
    public string? Label { get; set; }
    /// <summary>
    /// TimelineId and StatusFavoriteId sit beside the optional Timeline and StatusFavorite objects;
    /// nothing here keeps each id and its object in step.
    /// </summary>
    public int TimelineId { get; set; }
    public int StatusFavoriteId { get; set; }
    public StatusFavoriteItemModel? StatusFavorite { get; set; }
    public SearchTimelineItemModel? Timeline { get; set; }
    /// <summary>
    /// Statuses, AchTypes, IncludeOption, FocalRangePointIds and ControllerRef have no initializer
    /// and are null until set.
    /// </summary>
    public ICollection<StaItemModel> Statuses { get; set; }
    public ICollection<TypItemModel> AchTypes { get; set; }
    public IncludeOptionItemModel IncludeOption { get; set; }
    public int Count { get; set; }
    public string? Category { get; set; }
    public FocalRangeItemModel? FocalRange { get; set; }
    public int[] FocalRangePointIds { get; set; }  // Used only on Add for filter
    /// <summary>
    /// A flag separate from FocalRangePointIds.
    /// </summary>
    public bool UseFocalRangePoints { get; set; }
    public FocalIndividualItemModel? FocalIndividual { get; set; }
    public int[]? SecondaryFiltersOptionIds { get; set; }
    public int Order { get; set; }
    public bool BuiltIn { get; set; }
    public bool Default { get; set; }
    public bool Active { get; set; }
    /// <summary>
    /// Each view (link, preview, nested, rgraph, matrix and matrix levels L1, L2, L3 and LX) has
    /// its own pair of Active and Default flags.
    /// </summary>
    public bool LinkDefault { get; set; }
    public bool LinkActive { get; set; }
    public bool PreviewActive { get; set; }
    public bool PreviewDefault { get; set; }
    public bool NestedActive { get; set; }
    public bool NestedDefault { get; set; }
    public bool RgraphActive { get; set; }
    public bool RgraphDefault { get; set; }
    public bool MatrixActive { get; set; }
    public bool MatrixDefault { get; set; }
    public bool MatrixL1Active { get; set; }
    public bool MatrixL1Default { get; set; }
    public bool MatrixL2Active { get; set; }
    public bool MatrixL2Default { get; set; }
    public bool MatrixL3Active { get; set; }
    public bool MatrixL3Default { get; set; }
    public bool MatrixLXActive { get; set; }
    public bool MatrixLXDefault { get; set; }
    public string ControllerRef { get; set; }
    /// <summary>
    /// These five booleans are independent of one another.
    /// </summary>
    public bool Level1Only { get; set; }
    public bool PendingApprovals { get; set; }
    public bool OverdueAch { get; set; }
    public bool OverdueIndicators { get; set; }
    public bool Smart { get; set; }
}
