/*
 * Decides which chat sessions an account may see. It first resolves the individual behind the
 * account, falling back to the account a proxy acts for, then builds a session filter from the
 * account and that individual.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Attain.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Core.Chats;

public static class ChatSessionAccess
{
    public static int IndividualOf(AccountContextModel account)
    {
        ArgumentNullException.ThrowIfNull(account);
        if (account.IndividualId > 0)
            return account.IndividualId;
        // Example: a proxy with IndividualId 0 whose NonProxyAccount has 42 resolves to 42; if
        // neither id is positive the result is 0.
        if (account.IsProxy && (account.NonProxyAccount?.IndividualId ?? 0) > 0)
            return account.NonProxyAccount!.IndividualId;
        return 0;
    }

    public static Expression<Func<GAIChatSession, bool>> AccessibleTo(int accountId, int individualId)
    {
        // Returned as an expression tree so a LINQ query provider can translate it into the query.
        return s =>
            s.ParticipantId == accountId
            || s.IndLinks.Any(l => l.IndId == individualId);
    }
}
