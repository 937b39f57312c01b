/*
 * Maps a proxy assignment to its model. The individual and the proxy are converted with
 * ToItemModel(false). The inherited individual is converted the same way, but only when
 * InheritIndId is set.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class IndProxyExtensions
  {
    public static ProxyItemModel ToModel(this IndProxy entity)
    {

      return new ProxyItemModel
      {
        Id = entity.Id,
        Ind = entity.Ind.ToItemModel(false),
        ProxyInd = entity.ProxyInd.ToItemModel(false),
        InheritInd = entity.InheritIndId != null ? entity.InheritInd.ToItemModel(false) : null,
        Reports = entity.Reports
      };
    }
  }
}
