/*
 * Immutable records that carry the asking account and individual, the workspace scope and the time
 * window into query compilation, plus optional status keyword ids per security scope root.
 */
using Attain.Core.Contract.Exceptions;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract.Exceptions;
using Attain.Module.AI.Contract.QueryInterpretation;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Attain.Module.AI.Core.Query 
{
   /// <summary>
   /// StatusKeywords defaults to null, so callers may omit it. Record equality compares the list
   /// and dictionary by reference, not by contents.
   /// </summary>
   public sealed record QueryCompileContext(
      int CurrentAccountId,
      int CurrentIndividualId,
      IReadOnlyList<int> WorkspaceScope,
      QueryTimeWindow Window,
      IReadOnlyDictionary<SecurityScopeRoot, QueryStatusKeywordIds>? StatusKeywords = null);

   /// <summary>
   /// Holds two separate id lists: one for the open status and one for the closed status.
   /// </summary>
   public sealed record QueryStatusKeywordIds(
      IReadOnlyList<int> Open,
      IReadOnlyList<int> Closed);
}
