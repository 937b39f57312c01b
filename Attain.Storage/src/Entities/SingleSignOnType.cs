/*
 * Says where single sign-on applies; WebAndMobile equals WebOnly plus MobileOnly numerically.
 */
namespace Attain.Storage.Entities;

public enum SingleSignOnType : int
{
  None = 0,
  MobileOnly = 1,
  WebOnly = 2,
  WebAndMobile = 3
}
