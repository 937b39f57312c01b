/*
 * Metadata for an exported handler: the action reference string it answers to.
 */
namespace Attain.Module.Communication.Configuration
{
    public interface ICommunicationActionExport
    {
        string ActionReference { get; }
    }
}
