using System;

namespace Attain.Contract.Exceptions
{
	/// <summary>
	/// Helpers to convert between MfaRequiredException and a generic Exception carrying the MFA flags in its Data.
	/// </summary>
	public static class MfaRequiredExceptionExtensions
	{
		public static Exception AsException(this MfaRequiredException source)
		{
			return new Exception(source.Message, source.InnerException)
			{
				Source = source.Source,
				Data =
				{
					["CodeByEmailEnabled"] = source.CodeByEmailEnabled,
						["ConfigureAppRequired"] = source.ConfigureAppRequired,
				}
			};
		}

		public static MfaRequiredException AsMfaRequiredException(this Exception source)
		{
			if (source == null) return null;
			return new MfaRequiredException(source.Message, source.InnerException)
			{
				CodeByEmailEnabled = (bool)source.Data["CodeByEmailEnabled"],
				ConfigureAppRequired = (bool)source.Data["ConfigureAppRequired"],
                Source = source.Source
			};
		}
	}
}
