/*
 * Carries a source id with optional query and summary type strings, each mapped to its camel-case
 * JSON key.
 */
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

public class SourceSummarySearchParameters
{
	#region Properties
	[JsonProperty("sourceId")]
	public int SourceId { get; set; }
	[JsonProperty("query")]
	public string? Query { get; set; }
	[JsonProperty("summaryType")]
	public string? SummaryType { get; set; }
	#endregion
}
