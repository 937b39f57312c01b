namespace Attain.Storage.Contract
{
    public interface IEvidence<TKey>
    {
        TKey Id { get; set; }
    }
}
