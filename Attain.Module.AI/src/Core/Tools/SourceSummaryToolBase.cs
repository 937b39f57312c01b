/*
 * Abstract base whose subclasses report Mode as ChatToolMode.SourcesOnly unless they override it
 * again, and which passes their log through to the ChatToolBase constructor.
 */
using System.Linq.Expressions;
using System.Net.Http;
using Attain.Module.AI.Contract;
using Attain.Module.Sources.Contract;
using Attain.Contract.Logging;

namespace Attain.Module.AI.Core.Tools;

public abstract class SourceSummaryToolBase : ChatToolBase
{
	#region Properties
	public override ChatToolMode Mode => ChatToolMode.SourcesOnly;
	#endregion
	#region Constructors
	protected SourceSummaryToolBase(ILog log) : base(log) { }
	#endregion
}
