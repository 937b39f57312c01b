using System;

namespace Attain.Contract.Exceptions
{
	/// <summary>
	/// Lightweight exception used to signal that MFA code verification/completion is required.
	/// </summary>
	public class MfaRequiredException : Exception
    {
        public bool CodeByEmailEnabled { get; set; }
        public bool ConfigureAppRequired { get; set; }

		public MfaRequiredException()
		{
		}

		public MfaRequiredException(string message)
			: base(message)
		{
		}

		public MfaRequiredException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
