/*
 * Contract with a single parameterless Purge method.
 */
namespace Attain.Core.Contract.Cache {
  public interface IPurgeAttainCache {
    void Purge();
  }
}
