/*
 * Disposable contract that returns an IAuthenticationProvider for a type string, through Get or
 * TryGet.
 */
using System;
namespace Attain.Core.Contract.Configuration {
  public interface IAuthenticationProviderFactory : IDisposable {
    IAuthenticationProvider Get(string type);
    IAuthenticationProvider TryGet(string type);
  }
}
