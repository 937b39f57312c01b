using Newtonsoft.Json;
using Melritia.Contract.Security;
using Melritia.Module.AI.Contract.Tools;

namespace Melritia.Module.AI.Core.Tools;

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
