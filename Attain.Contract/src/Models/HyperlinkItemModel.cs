/*
 * A hyperlink record: id, internal id, title, URL, a Created flag, when and by whom it was
 * created, and its attachment type.
 */
using System;
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class HyperlinkItemModel
{
    public int Id { get; set; }

    public string InternalId { get; set; }

    public string Title { get; set; }

    public string Url { get; set; }
    public bool Created { get; set; }

    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; }
    public AttachmentType Type { get; set; }
}
