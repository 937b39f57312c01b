using System.Linq.Expressions;
using System.Net.Http;
using Melritia.Module.AI.Contract;
using Melritia.Module.Sources.Contract;
using Melritia.Contract.Logging;
using Melritia.Module.AI.Contract.Tools;

namespace Melritia.Module.AI.Core.Tools;

public abstract class SourceSummaryToolBase : ChatToolBase
{
	#region Properties
	public override ChatToolMode Mode => ChatToolMode.Summarize;
	#endregion
	#region Constructors
	protected SourceSummaryToolBase(ILog log) : base(log) { }
	#endregion
}
