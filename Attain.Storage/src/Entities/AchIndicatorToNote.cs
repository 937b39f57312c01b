/*
 * Join entity linking an AchIndicator to a CORNote. OnCreateLinkHistory records the two
 * foreign-key ids in AchIndicatorToNoteHistory for each indicator–note pairing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchIndicatorToNote : LinkWithHistory<AchIndicatorToNoteHistory>
{
    [ForeignKey(nameof(Indicator))]
    public int IndicatorId { get; set; }

    [ForeignKey(nameof(Note))]
    public int NoteId { get; set; }

    public virtual AchIndicator Indicator { get; set; }
    public virtual CORNote Note { get; set; }

    protected override void OnCreateLinkHistory(AchIndicatorToNoteHistory history)
    {
        history.IndicatorId = IndicatorId;
        history.NoteId = NoteId;
    }
}

public class AchIndicatorToNoteHistory : LinkHistory
{
    public int IndicatorId { get; set; }
    public int NoteId { get; set; }
}
