/*
 * A timeline of the older search favorites, chosen by id (TimelineId) and shown by title; the
 * filter date ranges take its place.
 */
namespace Attain.Contract.Models;

public class SearchTimelineItemModel
{
    public int Id { get; set; }
    public string Title { get; set; }
}
