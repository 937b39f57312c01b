/*
 * Declares no properties; its parameterless constructor does nothing.
 */
namespace Attain.Contract.Models.Messaging;

public class TeamsChatItemModel
{
    public TeamsChatItemModel()
    { }
}
