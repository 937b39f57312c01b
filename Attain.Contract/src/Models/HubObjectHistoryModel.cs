/*
 * Adds nothing to HistoryModel; it reuses every history field as is.
 */
namespace Attain.Contract.Models;

public class HubObjectHistoryModel : HistoryModel
{
}
