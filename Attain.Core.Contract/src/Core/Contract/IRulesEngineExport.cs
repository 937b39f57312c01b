/*
 * Contract exposing the ActionCategory of an implementation.
 */
using Attain.Contract.Enums;

namespace Attain.Core.Contract {
  public interface IRulesEngineExport {
    ActionCategory ActionCategory { get; }
  }
}
