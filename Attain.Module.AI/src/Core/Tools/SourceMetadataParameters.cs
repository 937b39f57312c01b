/*
 * Carries a source id and an optional title, bound by Newtonsoft.Json to sourceId and sourceTitle.
 */
using Newtonsoft.Json;

namespace Attain.Module.AI.Core.Tools;

public class SourceMetadataParameters
{
	#region Properties
	[JsonProperty("sourceId")]
	public int SourceId { get; set; }
	[JsonProperty("sourceTitle")]
	public string? SourceTitle { get; set; }
	#endregion
	#region Constructors
	#endregion
}
