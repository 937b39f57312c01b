/*
 * Disposable contract with a Type name, Authenticate returning a bool plus an out message, and
 * Expire by username.
 */
using System;
namespace Attain.Core.Contract.Configuration {
  public interface IAuthenticationProvider : IDisposable {
    string Type { get; }
    bool Authenticate(string username, string password, out string message);
    void Expire(string username);
  }
}
