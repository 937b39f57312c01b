/*
 * A keyword search option for filters that takes all its fields from IdTitleModel.
 */
using Attain.Contract.Models;

namespace Attain.Contract.Sync
{
    public class REFFilterKeywordSearchOptionModel : IdTitleModel { }
}
