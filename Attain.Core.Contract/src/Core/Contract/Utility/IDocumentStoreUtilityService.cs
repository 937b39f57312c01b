/*
 * Declares a generic document store keyed by Guid: Add takes any class-typed document, and Get
 * reads one back under the same type argument.
 */
namespace Attain.Core.Contract.Utility;

public interface IDocumentStoreUtilityService : IUtilityService, IServiceWithCache
{
	bool Add<TDocument>(Guid id, TDocument document) where TDocument : class;

	TDocument Get<TDocument>(Guid id) where TDocument : class;
}
