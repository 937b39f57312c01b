/*
 * Marker of the admin services: AdminServices collects every export of this contract
 * (ServiceExport(typeof(IXAdminService), typeof(IAdminService))) and hands them out by their interface.
 */
namespace Attain.Core.Contract
{
    public interface IAdminService
    {
    }
}
