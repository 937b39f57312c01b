/*
 * History row mirroring a resource's scalar fields, with category, data and version held only as
 * nullable ids and no navigation properties, so a snapshot carries no related objects.
 */
using Attain.Contract;
using Attain.Storage.Contract;
using System;

namespace Attain.Module.Help.Storage.Entities;

public class HelpResourceHistory : SharedHistory
{
    public int Id { get; set; }
    public string Title { get; set; }
    public HelpResourceType Type { get; set; }
    public long Size { get; set; }
    public string MimeType { get; set; }
    public string Link { get; set; }
    public Guid DataId { get; set; }
    public int? ResourceDataId { get; set; }
    public int? CategoryId { get; set; }
    public int? AttainVersionId { get; set; }


    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
