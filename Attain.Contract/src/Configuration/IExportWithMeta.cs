/*
 * T is covariant (out), so an IExportWithMeta<Derived> can be assigned to an
 * IExportWithMeta<Base>, and it also extends the non-generic IExportWithMeta.
 */
namespace Attain.Contract.Configuration;

public interface IExportWithMeta<out T> : IExportWithMeta
{
    T Metadata { get; }
}
