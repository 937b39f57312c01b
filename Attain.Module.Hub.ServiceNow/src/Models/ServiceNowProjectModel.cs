/*
 * Declares a ServiceNow project type that adds nothing to HubObjectModel.
 */
using Attain.Contract.Models;

namespace Attain.Module.Hub.ServiceNow.Models
{
    public class ServiceNowProjectModel : HubObjectModel
    {
    }
}
