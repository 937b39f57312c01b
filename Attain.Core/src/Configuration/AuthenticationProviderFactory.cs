/*
 * Picks an authentication provider by its Type string from a set of lazily created providers, and
 * disposes only the providers that were actually created when the factory is disposed.
 */
using Attain.Core.Contract.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Core.Configuration
{
	[Export(typeof(Contract.Configuration.IAuthenticationProviderFactory))]
	public class AuthenticationProviderFactory : Contract.Configuration.IAuthenticationProviderFactory, IDisposable
	{
		private readonly IEnumerable<Lazy<Contract.Configuration.IAuthenticationProvider>> _lazyProviders;
		private bool _disposed;

		public AuthenticationProviderFactory(IEnumerable<Lazy<Contract.Configuration.IAuthenticationProvider>> lazyProviders)
		{
			_lazyProviders = lazyProviders;
		}

		public IAuthenticationProvider Get(string type)
		{
			// Same lookup as TryGet, but a missing type becomes an AttainException instead of a
			// null result.
			return TryGet(type) ?? throw new AttainException("No provider for " + type + " authentication found.");
		}
		public IAuthenticationProvider TryGet(string type)
		{
			// Select creates each lazy provider in turn until one matches, so a miss creates every
			// provider; returns null when no provider has the type.
			return _lazyProviders.Select(lp => lp.Value).FirstOrDefault(p => p.Type == type);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing.
			if (_disposed) return;

			if (disposing)
			{
				// Dispose managed resources.
				foreach (var lp in _lazyProviders)
				{
					// Checking IsValueCreated avoids creating a provider only to dispose it.
					if (lp.IsValueCreated)
					{
						((IDisposable)lp.Value).Dispose();
					}
				}
			}

			_disposed = true;
		}
	}
}
