/*
 * Versionable row, kept without history, that describes an AI deployment endpoint by host, name,
 * API key, active and preview flags and a deployment type.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage;

public class GAIChatDeployment : SharedVersionable<int>
{
	public int Id { get; set; }
	public string Host { get; set; }
	public string Name { get; set; }
	public string APIKey { get; set; }
	public bool Active { get; set; }
	public bool Preview { get; set; }
	public DeploymentType Type { get; set; }
}
