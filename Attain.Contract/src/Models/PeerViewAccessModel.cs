/*
 * Turns peer view on or off, with optional include and exclude strings.
 */
namespace Attain.Contract.Models;

public class PeerViewAccessModel
{
    public bool On { get; set; }
    public string? Includes { get; set; }
    public string? Excludes { get; set; }
}
