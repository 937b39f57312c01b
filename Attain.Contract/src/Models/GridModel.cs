/*
 * Wraps the list of grid rows, each a GridIndividualModel.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class GridModel
{
    public List<GridIndividualModel> Items { get; set; }
}
