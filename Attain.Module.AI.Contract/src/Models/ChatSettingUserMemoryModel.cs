/*
 * Holds one account's memory text, keyed by AccountId.
 */
namespace Attain.Module.AI.Contract.Models;

public class ChatSettingUserMemoryModel
{
    public int AccountId { get; set; }
    public string Memory { get; set; }
}
