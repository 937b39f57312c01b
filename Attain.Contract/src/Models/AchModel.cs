/*
 * A full Ach record. On top of AchItemModel it adds workspace, origin and organization, image
 * data, permissions and ratings, plus link lists for other Ach items, Ind items, security roles
 * and hub sources.
 */
using Attain.Contract.Enums;
using System.Runtime.Serialization;

namespace Attain.Contract.Models;

/// <summary>
/// Repeats the KnownType entries so that serializers reading an AchModel also accept the linked
/// subclasses.
/// </summary>
[KnownType(typeof(AchItemLinkedModel))]
[KnownType(typeof(AchItemLinkedToIndModel))]
public class AchModel : AchItemModel
{

    public AchModel() : base()
    {
    }

    /// <summary>
    /// Both copy constructors call base() and run CopyProperties here instead of using the base
    /// copy constructor. The AchItemModel overload is picked when the argument's static type is
    /// AchItemModel.
    /// </summary>
    public AchModel(AchItemModel baseObject) : base()
    {
        this.CopyProperties(baseObject);
    }
    public AchModel(CoreItemModel baseObject) : base()
    {
        this.CopyProperties(baseObject);
    }

    public int? WorkspaceId { get; set; }
    public int? OriginId { get; set; }

    public int? OrgId { get; set; }
    public OrgItemModel Org { get; set; }
    public string Image { get; set; }
    public string ImageMetadata { get; set; }
    public PermissionType Permissions { get; set; }
    public AchRatingModel Ratings { get; set; }
    public IList<AchItemLinkedModel> AchLinks { get; set; } = new List<AchItemLinkedModel>();
    public IList<IndItemLinkedToAchModel> IndLinks { get; set; } = new List<IndItemLinkedToAchModel>();
    public IList<SecurityRoleItemModel> SecurityRoles { get; set; } = new List<SecurityRoleItemModel>();
    public IList<HubSourceSectionModel> HubSources { get; set; } = new List<HubSourceSectionModel>();
}
