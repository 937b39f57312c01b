using System.Linq.Expressions;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Tools;
using Attain.Contract.Logging;

namespace Attain.Module.AI.Core.Tools;

public abstract class WorkspaceToolBase : ChatToolBase 
{
	#region Properties
	public override ChatToolMode Mode => ChatToolMode.Research;
	#endregion
	#region Constructors
	protected WorkspaceToolBase(ILog log) : base(log) { }
	#endregion
}
