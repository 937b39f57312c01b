/*
 * Finds the rules-engine action handler for an action category using each lazy handler's category
 * metadata, so a lookup creates only the handler it returns.
 */
using Attain.Core.Contract;
using Attain.Contract.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Core.Configuration
{
	[Export]
	public class RulesEngineActionHandlerFactory
	{
		private IEnumerable<LazyWithMeta<IRulesEngineActionHandler, ActionCategory>> _lazyRulesEngineActionHandlers;
		/// <summary>
		/// Enumerating this property creates every handler.
		/// </summary>
		public IEnumerable<IRulesEngineActionHandler> RulesEngineActionHandlers => _lazyRulesEngineActionHandlers.Select(x => x.Value);

		public RulesEngineActionHandlerFactory(IEnumerable<LazyWithMeta<IRulesEngineActionHandler, ActionCategory>> lazyRulesEngineActionHandlers)
		{
			_lazyRulesEngineActionHandlers = lazyRulesEngineActionHandlers;
		}


		/// <summary>
		/// Return the IRulesEngineActionHandler registered for the given action category.
		/// </summary>
		/// <param name="actionCategory"></param>
		/// <returns></returns>
		public IRulesEngineActionHandler Get(ActionCategory actionCategory)
		{
			// Compares metadata only, so handlers are not created during the search; when two
			// share a category the first registered wins.
			var match = _lazyRulesEngineActionHandlers.FirstOrDefault(fb => fb.Metadata == actionCategory);
			// A missing category throws rather than returning null, so callers need no null check.
			if (match == null) { throw new InvalidOperationException($"No {nameof(IRulesEngineActionHandler)} found with action category '{actionCategory}'"); }
			return match.Value;
		}
	}
}
