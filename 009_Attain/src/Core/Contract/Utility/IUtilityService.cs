using Attain.Contract;
using Attain.Storage.Contract.Stash;

namespace Attain.Core.Contract.Utility
{
    public interface IUtilityService
    {

    }
}
