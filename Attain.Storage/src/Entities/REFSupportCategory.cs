/*
 * Defines a versioned support category. GetRecordId reports its Id, and OnCreateHistory copies
 * Title and InternalRef, but not Id, into a REFSupportCategoryHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Mappings;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities;

public class REFSupportCategory : VersionableWithHistory<REFSupportCategoryHistory>
{
    public override int Id { get; set; }
    public string InternalRef { get; set; }
    public string Title { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }

    protected override void OnCreateHistory(REFSupportCategoryHistory history)
    {
        history.Title = Title;
        history.InternalRef = InternalRef;
    }

}
