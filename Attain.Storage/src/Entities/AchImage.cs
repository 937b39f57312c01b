/*
 * Stores an image's bytes together with its MIME type, size and file name. OnCreateHistory writes
 * a history copy of all five columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchImage : VersionableWithHistory<AchImageHistory>
{
    public override int Id { get; set; }

    public byte[] Image { get; set; }
    public string MimeType { get; set; }
    public int Size { get; set; }
    public string Filename { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }


    /// <summary>
    /// The history gets the same byte[] reference, not a copy of the array. Changing the array's
    /// contents in place after this call also changes what the history holds.
    /// </summary>
    protected override void OnCreateHistory(AchImageHistory history)
    {
        history.Id = Id;
        history.Image = Image;
        history.MimeType = MimeType;
        history.Size = Size;
        history.Filename = Filename;
    }
}

public class AchImageHistory : History
{
    public int Id { get; set; }

    public byte[] Image { get; set; }
    public string MimeType { get; set; }
    public int Size { get; set; }
    public string Filename { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
