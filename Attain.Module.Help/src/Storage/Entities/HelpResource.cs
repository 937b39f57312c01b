/*
 * Versioned resource entity whose metadata (title, type, size, mime type, link, data guid) lives
 * here, while the bytes sit in a separate HelpResourceData row reached by the nullable
 * ResourceDataId. Category and version links are nullable too. OnCreateHistory copies every scalar
 * field except Id into the history row, keeping the foreign keys as plain ids rather than
 * navigation objects.
 */
using Attain.Contract;
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Help.Storage.Entities;

public class HelpResource : SharedVersionableWithHistory<HelpResourceHistory>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public HelpResourceType Type { get; set; }
    public long Size { get; set; }
    public string MimeType { get; set; }
    public string Link { get; set; }
    public Guid DataId { get; set; }
    
    [ForeignKey(nameof(ResourceData))]
    public int? ResourceDataId { get; set; }
    public virtual HelpResourceData ResourceData { get; set; }
    
    [ForeignKey(nameof(Category))]
    public int? CategoryId { get; set; }
    public HelpCategory Category { get; set; }
    
    [ForeignKey(nameof(AttainVersion))]
    public int? AttainVersionId { get; set; }
    public HelpVersion AttainVersion { get; set; }
    
    public override int GetRecordId() => Id;

    protected override void OnCreateHistory(HelpResourceHistory history)
    {
        history.Title = Title;
        history.Type = Type;
        history.Size = Size;
        history.MimeType = MimeType;
        history.Link = Link;
        history.DataId = DataId;
        history.ResourceDataId = ResourceDataId;
        history.CategoryId = CategoryId;
        history.AttainVersionId = AttainVersionId;
    }
}
