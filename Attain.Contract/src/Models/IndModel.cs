/*
 * Full individual view built on IndItemModel, adding a manager flag, proxy, achievement and
 * individual links, a default favorite, layout modes, peer access, department, hyperlinks and
 * attachments.
 */
using System.Collections.Generic;
using Attain.Contract.Dtos;

namespace Attain.Contract.Models;

public class IndModel : IndItemModel
{
    public bool IsManager { get; set; }

    public CoreItemModel Proxy { get; set; }
    public IList<AchItemLinkedModel> AchLinks { get; set; }

    public IList<IndItemLinkedModel> IndLinks { get; set; }

    public FilterFavoriteModel DefaultAchFavorite { get; set; }
    public ModeModel NestedLayoutMode { get; set; }

    public ModeModel RgraphLayoutMode { get; set; }

    public PeerViewAccessModel PeerViewAccess { get; set; }

    public DepItemModel Department { get; set; }

    public IList<HyperlinkItemModel> Hyperlinks { get; set; }

    public IList<AttachmentItemModel> Attachments { get; set; }

    /// <summary>
    /// Runs after IndItemModel's parameterless constructor; leaves Proxy, NestedLayoutMode and
    /// RgraphLayoutMode null while giving every other reference property declared here an empty
    /// default.
    /// </summary>
    public IndModel()
    {
        DefaultAchFavorite = new FilterFavoriteModel();
        AchLinks = new List<AchItemLinkedModel>();
        IndLinks = new List<IndItemLinkedModel>();
        PeerViewAccess = new PeerViewAccessModel();
        Hyperlinks = new List<HyperlinkItemModel>();
        Attachments = new List<AttachmentItemModel>();
        Department = new DepItemModel();
    }
}
