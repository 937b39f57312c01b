/*
 * Declares a HubObjectModel subclass whose parameterless constructor does nothing beyond the
 * implicit base call.
 */
using Attain.Contract.Models;
using Attain.Storage.Contract;

namespace Attain.Module.Hub.DevOps.Models;

public class DevOpsWorkItemModel : HubObjectModel {
	public DevOpsWorkItemModel() {
	}
}
