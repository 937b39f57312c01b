/*
 * Cache contract whose Get takes a Func named fresh and an optional expiry, with account-scoped
 * overloads for Get and Evict, plus Purge by key.
 */
namespace Attain.Core.Contract.Cache {
  public interface IAttainCache {
    TResult Get<TResult>(string key, Func<TResult> fresh, TimeSpan? expire = null);
    TResult Get<TResult>(int accountId, string key, Func<TResult> fresh, TimeSpan? expire = null);
    void Evict(string key);
    void Evict(int accountId, string key);
    void Purge(string key);
  }
}
