/*
 * Account context extended with a name-to-string Apis map, help entries and an API token; the help
 * arrays start empty rather than null.
 */
namespace Attain.Contract.Models;

public class AccountAndApiContextModel : AccountContextModel
{
    public Dictionary<string, string>? Apis { get; set; }
    
    public object[] InlinesHelp { get; set; } = Array.Empty<object>();
    public string[] ScreensHelp { get; set; } = Array.Empty<string>();

    public string ApiToken { get; set; }
}
