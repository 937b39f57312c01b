/*
 * Items grouped under one source; Items starts empty, so it is not null unless assigned null.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class HubSourceSectionModel
{
    public string Source { get; set; }
    public string InternalRef { get; set; }
    public IList<HubObjectItemModel> Items { get; set; } = new List<HubObjectItemModel>();
}
