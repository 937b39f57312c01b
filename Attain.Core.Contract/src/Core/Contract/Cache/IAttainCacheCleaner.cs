/*
 * Contract with a single parameterless CleanAll method.
 */
namespace Attain.Core.Contract.Cache {
  public interface IAttainCacheCleaner {
    void CleanAll();
  }
}
