using System;

namespace Attain.Contract.Exceptions
{
	/// <summary>
	/// Exception raised when a user's password has expired and must be changed before proceeding.
	/// </summary>
	public class PasswordExpiredException : Exception
	{
		/// <summary>
		/// The user identity associated with the exception.
		/// </summary>
		public string Identity { get; set; }

		/// <summary>
		/// Optional correlation identifier.
		/// </summary>
		public string CorrelationIdentifier { get; set; }

		public PasswordExpiredException()
		{
		}

		public PasswordExpiredException(string message)
			: base(message)
		{
		}

		public PasswordExpiredException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
