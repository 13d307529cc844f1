using System;

namespace MelriRa
{
	/// <summary>
	/// CSV reader Exception.
	/// </summary>
	public class CSVReaderException : ApplicationException
	{
		/// <summary>
		/// Carries only a message; no inner exception is kept.
		/// </summary>
		public CSVReaderException(string message) : base(message)
		{
		}
	}
}
