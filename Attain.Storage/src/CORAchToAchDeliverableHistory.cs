/*
 * Link history record carrying the AchId and DeliverableId of the linked pair.
 */
using Attain.Storage.Contract;

namespace Attain.Storage;

public class CORAchToAchDeliverableHistory : LinkHistory
{
    public int AchId { get; set; }
    public int DeliverableId { get; set; }
}
