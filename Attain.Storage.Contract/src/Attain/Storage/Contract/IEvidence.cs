/*
 * Entities with a settable Id, an int unless another key type is chosen.
 */
namespace Attain.Storage.Contract
{
    public interface IEvidence : IEvidence<int>
    {
    }

    public interface IEvidence<TKey>
    {
        TKey Id { get; set; }
    }
}
