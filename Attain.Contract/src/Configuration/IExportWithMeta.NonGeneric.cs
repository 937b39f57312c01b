/*
 * The non-generic side of IExportWithMeta<T>: marks an export that carries metadata, whatever
 * its type.
 */
namespace Attain.Contract.Configuration;

public interface IExportWithMeta
{
}
