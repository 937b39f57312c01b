/*
 * Carries a single source id, read by Newtonsoft.Json from the sourceId key.
 */
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

public class SourceDetailedSummaryParameters
{
	#region Properties
	[JsonProperty("sourceId")]
	public int SourceId { get; set; }
	#endregion
	#region Constructors
	#endregion
}
