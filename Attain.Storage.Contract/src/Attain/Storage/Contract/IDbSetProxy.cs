/*
 * Lets callers add an entity to a set without knowing its type.
 */
namespace Attain.Storage.Contract;

public interface IDbSetProxy
{
    object Add(object entity);
}
