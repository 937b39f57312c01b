/*
 * Contract for services that expose an IAttainCache through a Cache property.
 */
using Attain.Core.Contract.Cache;

namespace Attain.Core.Contract {
  public interface IServiceWithCache {
    IAttainCache Cache { get; }
  }
}
