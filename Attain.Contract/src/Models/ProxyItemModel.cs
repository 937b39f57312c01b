/*
 * Pairs an individual with a proxy individual, a reports mode, and an optional individual to
 * inherit from.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class ProxyItemModel
{
    public int Id { get; set; }
    public IndItemModel? Ind { get; set; }
    public IndItemModel? ProxyInd { get; set; }
    public ProxyReportsMode Reports { get; set; }
    public IndItemModel? InheritInd { get; set; }
}
