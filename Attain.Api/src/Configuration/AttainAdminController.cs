/*
 * Base class for admin controllers. It passes the core services and dependencies on to
 * AttainController and adds the admin services, which each access to Admin reads through the
 * factory's Value.
 */
using Attain.Core;
using Attain.Core.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration;

/// <summary>
/// Attain admin specific controller.
/// </summary>
public abstract class AttainAdminController : AttainController
{
  private readonly ExportFactory<IAdminServices> _adminServices;

  protected IAdminServices Admin => _adminServices.Value;

  protected AttainAdminController(ExportFactory<IAdminServices> adminServices,

    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies) : base(coreServices, coreDependencies)
  {
    _adminServices = adminServices;
  }
}
