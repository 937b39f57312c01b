/*
 * Lists the authentication methods, with Unknown as zero.
 */
namespace Attain.Storage.Entities;

public enum AuthType
{
  Unknown = 0,
  ADFS = 1,
  OAuth = 2,
  OpenID = 3
}
