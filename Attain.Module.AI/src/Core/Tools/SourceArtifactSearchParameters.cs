/*
 * Carries a source id and an optional query, mapped by Newtonsoft.Json to camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

public class SourceArtifactSearchParameters
{
	#region Properties
	[JsonProperty("sourceId")]
	public int SourceId { get; set; }
	[JsonProperty("query")]
	public string? Query { get; set; }
	#endregion
	#region Constructors
	#endregion
}
