/*
 * Name look-ups on the storage context: the display name of an account's individual (or of the
 * proxied individual), as E2M.GetIndNameByAccId gives it.
 */
namespace Attain.Storage.Entities
{
    public static class AttainDbContextExtensions
    {
        public static string GetIndNameByAccId(this AttainDbContext db, int id, int? proxyId = null)
        {
            return E2M.GetIndNameByAccId(db, id, proxyId);
        }
    }
}
