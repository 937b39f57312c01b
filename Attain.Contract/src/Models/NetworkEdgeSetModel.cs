/*
 * Carries one edge's drawing overrides within a given network.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class NetworkEdgeSetModel
{
    public int NetworkId { get; set; }
    public NetworkLinkKind LinkKind { get; set; }
    public int LinkId { get; set; }
    public bool Stubbed { get; set; }
    public string? Points { get; set; }
    public string? Style { get; set; }

    /// <summary>
    /// True only when not stubbed and Points and Style are both blank; for example, Stubbed false,
    /// Points "  " and Style null give true.
    /// </summary>
    public bool IsDefault => !Stubbed && string.IsNullOrWhiteSpace(Points) && string.IsNullOrWhiteSpace(Style);
}
