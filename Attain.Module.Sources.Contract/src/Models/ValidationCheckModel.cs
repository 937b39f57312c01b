/*
 * One named check within a validation result, with its pass flag and failure message.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ValidationCheckModel
{
    public string CheckName { get; set; }
    public bool Passed { get; set; }
    public string FailureMessage { get; set; }
}
