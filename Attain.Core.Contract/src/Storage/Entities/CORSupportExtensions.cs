/*
 * Maps a support ticket to its item model. The creator is named by the account login when the
 * account has no linked individual, and by that individual's title otherwise.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class CORSupportExtensions
  {
    public static SupportTicketItemModel ToModel(this CORSupport entity)
    {
      // Account must be loaded, because its IndId is read before any null-conditional access.
      var CreatedBy = ((entity.Account.IndId == null) ? entity.Account.Login : entity.Account?.Ind?.GetIndTitle());

      return new SupportTicketItemModel
      {
        Id = entity.Id,
        Description = entity.Description,
        SubmitDate = entity.CreatedAt,
        CreatedBy = CreatedBy,
        Category = entity.Category?.ToModel(),
        StatusData = entity.Status?.ToItemModelLightNullable(),
        Platform = entity.Platform
      };
    }
  }
}
