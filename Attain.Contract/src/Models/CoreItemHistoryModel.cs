/*
 * Core-item history entry that adds no members to HistoryModel; only its debugger display is set.
 */
using Attain.Contract.Enums;
using System.Diagnostics;

namespace Attain.Contract.Models
{
    [DebuggerDisplay("[{FieldTitle,nq}] {NewValue,nq} {RequiresApproval}")]
    public class CoreItemHistoryModel : HistoryModel
    {
    }
}
