/*
 * Gives access to the current account and request context: IAccountContext offers read access
 * through Current and Request, and Service returns IAccountContextService, which extends it with
 * Get and Set, request-context setters, Remove and feature checks. SetRequestContext takes an
 * optional account context that defaults to null, and HasFeatureActually takes an optional
 * expAccId.
 */
using Attain.Contract.Models;

namespace Attain.Contract;

public interface IAccountContext
{
    AccountContextModel Current { get; }
    RequestContextModel Request { get; }
    IAccountContextService Service { get; }
}

public interface IAccountContextService : IAccountContext
{
    AccountContextModel Get();
    void Set(AccountContextModel accountContext);

    RequestContextModel GetRequestContext();
    void SetRequestContext(RequestContextModel requestContext, AccountContextModel accountContext = null);

    void Remove();

    bool HasFeature(int ftrId);
    bool HasFeatureActually(int ftrId, int? expAccId = null);
    bool OriginalAccountHasFeature(int ftrId);

    /// <summary>
    /// Validates whether the specified feature is available for the current account context.
    /// </summary>
    /// <param name="ftrId">The unique identifier of the feature to validate.</param>
    void ValidateFeature(int ftrId);

    void TrySetRemoteRequestMetadata(object actionContext = null);
}
