using System;
using System.Runtime.Serialization;

namespace Ellemex.Framework.SmmBasics
{
	/// <summary>
	/// Signals a data integrity error.
	/// </summary>
	[Serializable]
	public class SmmDataCorruptException : SmmException
	{
		/// <summary>
		/// Initializes a new instance of the SmmDataCorruptException class.
		/// </summary>
		public SmmDataCorruptException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SmmDataCorruptException class
		/// with a specified error message.
		/// </summary>
		public SmmDataCorruptException(string message)
			: base(message)
		{
		}
		/// <summary>
		/// Initializes a new instance of the SmmDataCorruptException class
		/// with a specified error message and a reference to the inner
		/// exception that is the cause of this exception.
		/// </summary>
		public SmmDataCorruptException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SmmDataCorruptException class
		/// with serialized data.
		/// </summary>
		protected SmmDataCorruptException(SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
		}
	}
}
