/*
 * Takes a database context, passed as a plain object, for seeding.
 */
namespace Attain.Storage.Contract;

public interface ISeedDataContextProvider
{
    void SetContext(object db);
}
