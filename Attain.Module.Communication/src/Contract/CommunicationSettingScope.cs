/*
 * Scopes that a communication setting is read or listed under by the settings services.
 */
using Attain.Core.Contract;

namespace Attain.Module.Communication.Contract
{
    public enum CommunicationSettingScope
    {
        System,
        Site,
        Organization,
        Account
    }


}
