/*
 * Exposes a password value together with the name of the property it comes from, both read-only.
 */
namespace Attain.Contract.Models;

public interface IModelWithPassword
{
    string Password { get; }
    string PropertyName { get; }
}
