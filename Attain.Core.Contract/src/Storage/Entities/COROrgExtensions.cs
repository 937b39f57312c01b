/*
 * Maps an organisation entity to OrgModel. Status and item type are converted only when present,
 * and Type is always fixed to "org".
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class COROrgExtensions
  {
    public static OrgModel ToModel(this COROrg corOrg)
    {
      return new OrgModel
      {
        Id = corOrg.Id,
        Title = corOrg.Title,
        Status = corOrg.Status?.ToItemModel(),
        ItemType = corOrg.ItemType?.ToItemModel(null),
        Type = "org",
        Version = corOrg.Version,
      };
    }
  }
}
