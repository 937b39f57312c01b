/*
 * Summary of an object tied to an AchId: title, URL, creation time and author, source reference,
 * type and system.
 */
using System;

namespace Attain.Contract.Models;

public class HubObjectItemModel
{
    public int Id { get; set; }

    public string Title { get; set; }

    public string Url { get; set; }

    public DateTime CreatedAt { get; set; }

    public string CreatedBy { get; set; }

    public string SourceRef { get; set; }

    public int AchId { get; set; }

    public string Type { get; set; }

    public string System { get; set; }
}
