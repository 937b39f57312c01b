/*
 * Abstract base that reports Mode as ChatToolMode.WorkspacesOnly for subclasses and forwards their
 * log to the ChatToolBase constructor.
 */
using System.Linq.Expressions;
using Attain.Module.AI.Contract;
using Attain.Contract.Logging;

namespace Attain.Module.AI.Core.Tools;

public abstract class WorkspaceToolBase : ChatToolBase 
{
	#region Properties
	public override ChatToolMode Mode => ChatToolMode.WorkspacesOnly;
	#endregion
	#region Constructors
	protected WorkspaceToolBase(ILog log) : base(log) { }
	#endregion
}
