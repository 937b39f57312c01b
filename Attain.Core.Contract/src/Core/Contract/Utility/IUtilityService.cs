/*
 * A marker interface with no members, extended by each utility contract here.
 */
using Attain.Contract;

namespace Attain.Core.Contract.Utility
{
    public interface IUtilityService
    {

    }
}
