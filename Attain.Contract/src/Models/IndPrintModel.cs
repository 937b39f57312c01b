/*
 * Print data for an individual with its achievements; the constructor starts Achievements as an
 * empty list.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class IndPrintModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public ICollection<IndAchPrintModel> Achievements { get; set; }

    public IndPrintModel()
    {
        Achievements = new List<IndAchPrintModel>();
    }
}
