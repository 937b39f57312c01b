using Attain.Storage.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

/// <summary>
/// One row per detected progress signal. REFSignalType FKs (rather than
/// strings) so signal types are editable from Admin — adding a new monitor
/// is a row INSERT, not a code change.
/// </summary>
public class CORSignal : VersionableWithHistory<CORSignalHistory>
{
    public override int Id { get; set; }
    [ForeignKey("Type")]
    public int TypeId { get; set; }
    [ForeignKey("Status")]
    public int StatusId { get; set; }
    public DateTime DetectedAt { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public decimal? Confidence { get; set; }
    public string Explanation { get; set; }
    public string SmartExplanation { get; set; }
    public string SmartContext { get; set; }

    public virtual REFSignalType Type { get; set; }
    public virtual REFStatus Status { get; set; }
    public virtual ICollection<SignalEvidence> Evidence { get; set; }
    public virtual ICollection<CORAchToSignal> AchievementLinks { get; set; }

    /// <summary>Universal pin links. One signal can be pinned to one or more sources.</summary>
    public virtual ICollection<CORSignalToSource> SourceLinks { get; set; }

    protected override void OnCreateHistory(CORSignalHistory history)
    {
        history.Id = Id;
        history.TypeId = TypeId;
        history.StatusId = StatusId;
        history.DetectedAt = DetectedAt;
        history.ResolvedAt = ResolvedAt;
        history.Confidence = Confidence;
        history.Explanation = Explanation;
        history.SmartExplanation = SmartExplanation;
        history.SmartContext = SmartContext;
    }
}

public class CORSignalHistory : History
{
    public int Id { get; set; }
    public int? TypeId { get; set; }
    public int? StatusId { get; set; }
    public DateTime? DetectedAt { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public decimal? Confidence { get; set; }
    public string Explanation { get; set; }
    public string SmartExplanation { get; set; }
    public string SmartContext { get; set; }
    public override void SetRecordId(int id) => Id = id;
}
