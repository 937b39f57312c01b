/*
 * One grid row: a nested core item plus its list of achievement items.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class GridIndividualModel : CoreItemNestedModel
{
    public List<CoreItemModel> Achievements { get; set; }
}
