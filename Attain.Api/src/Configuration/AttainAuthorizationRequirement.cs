/*
 * A requirement with no data that authorization policies can refer to.
 */
using Microsoft.AspNetCore.Authorization;

namespace Attain.Api.Configuration;

public class AttainAuthorizationRequirement : IAuthorizationRequirement
{
  public AttainAuthorizationRequirement()
  {
  }
}
