/*
 * Metadata contract naming the contract type a Hub plugin service is exported for.
 */
using System;

namespace Attain.Module.Hub.Configuration;

public interface IHubPluginExport
{
    Type InterfacedType { get; }
}
