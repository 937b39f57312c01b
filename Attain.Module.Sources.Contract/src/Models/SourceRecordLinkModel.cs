/*
 * A plain data carrier for one link between a source and an Ach record, holding both ids and
 * titles, plus a link type and notes.
 */
namespace Attain.Module.Sources.Contract.Models;

public class SourceRecordLinkModel
{
    public int Id { get; set; }
    public int SourceId { get; set; }
    public string SourceTitle { get; set; }
    public int AchId { get; set; }
    public string AchTitle { get; set; }
    public string LinkType { get; set; }
    public string Notes { get; set; }
}
