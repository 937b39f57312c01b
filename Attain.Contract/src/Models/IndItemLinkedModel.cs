using System;
using System.Diagnostics;

namespace Attain.Contract.Models;

[DebuggerDisplay("({Id}) {Title,nq} [IndItemLinkedModel]")]
public class IndItemLinkedModel : IndItemModel
{
    public string LinkType { get; set; }
    public int LinkTypeId { get; set; }

    /// <summary>
    /// "Subject1" or "Subject2" based on the Link Type
    /// </summary>
    public string LinkSide { get; set; }

    public IndItemLinkedModel()
        : base()
    {
    }

    public IndItemLinkedModel(IndItemModel baseObject) : base(baseObject)
    {
    }
}
