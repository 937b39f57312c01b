/*
 * A synchronized field given as name, value and type strings.
 */
namespace Attain.Contract.Models;

public class HubObjectSynchronizedFieldModel
{
    public string Name { get; set; }

    public string Value { get; set; }

    public string Type { get; set; }
}
