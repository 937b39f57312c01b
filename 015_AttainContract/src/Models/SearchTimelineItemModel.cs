/*
 * A timeline of the older search favorites, chosen by id (TimelineId) and shown by title; the
 * filter date ranges take its place.
 */
using System;

namespace Attain.Contract.Models;

[Obsolete("Use Filter* Models when it's not needed anymore.")]
public class SearchTimelineItemModel
{
    public int Id { get; set; }
    public string Title { get; set; }
}
