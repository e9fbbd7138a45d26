using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
	/// <summary>
	/// SharpZipBaseException is the base exception class for SharpZipLib.
	/// All exceptions thrown by SharpZipLib inherit from this class.
	/// </summary>
	[Serializable]
	public class SharpZipBaseException : ApplicationException
	{
		/// <summary>
		/// Deserialization constructor 
		/// </summary>
		/// <param name="info"><see cref="SerializationInfo"/> for this constructor</param>
		/// <param name="context"><see cref="StreamingContext"/> for this constructor</param>
		protected SharpZipBaseException(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class.
		/// </summary>
		public SharpZipBaseException()
        { }

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class with a specified error message.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		public SharpZipBaseException(string message) : base(message)
        { }

		/// <summary>
		/// Initalise a new instance of SharpZipBaseException.
		/// </summary>
		/// <param name="message">A message describing the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public SharpZipBaseException(string message, Exception innerException) :
			base(message, innerException)
		{
		}
	}
}
