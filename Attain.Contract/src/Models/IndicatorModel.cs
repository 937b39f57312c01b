/*
 * Adds an AchId and a list of notes to an indicator item.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class IndicatorModel : IndicatorItemModel
{
    public int AchId { get; set; }

    public IList<NoteItemModel> Notes { get; set; }
}
