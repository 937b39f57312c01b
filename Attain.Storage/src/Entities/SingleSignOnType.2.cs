/*
 * Single sign-on modes, numbered from None = 0 to WebAndMobile = 3.
 */
namespace Attain.Storage.Entities;
public enum SingleSignOnType {
  None,
  MobileOnly,
  WebOnly,
  WebAndMobile
}   
