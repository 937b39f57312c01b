using System.Linq.Expressions;
using Melritia.Module.AI.Contract;
using Melritia.Module.AI.Contract.Tools;
using Melritia.Contract.Logging;

namespace Melritia.Module.AI.Core.Tools;

public abstract class WorkspaceToolBase : ChatToolBase 
{
	#region Properties
	public override ChatToolMode Mode => ChatToolMode.Research;
	#endregion
	#region Constructors
	protected WorkspaceToolBase(ILog log) : base(log) { }
	#endregion
}
