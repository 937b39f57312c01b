/*
 * Describes one model deployment: its names, model format and version, provisioning state and
 * current capacity, plus RequestLimitCount and TokenLimitCount, each paired with
 * RequestRenevalPeriod or TokenRenevalPeriod.
 */
namespace Attain.Module.AI.Contract.Models;

public class DeploymentInfoModel
{
    public string Name { get; set; } = string.Empty;
    public string ModelName { get; set; } = string.Empty;
    public string ModelFormat { get; set; } = string.Empty;
    public string ModelVersion { get; set; } = string.Empty;
    public string ProvisioningState { get; set; } = string.Empty;
    public int CurrentCapacity { get; set; }
    public int RequestRenevalPeriod { get; set; }
    public int RequestLimitCount { get; set; }
    public int TokenRenevalPeriod { get; set; }
    public int TokenLimitCount { get; set; }
}
