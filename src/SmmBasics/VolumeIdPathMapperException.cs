using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ellemex.Framework.SmmBasics
{
	/// <summary>
	/// Represents errors during volume id path mapping
	/// </summary>
	[Serializable]
	public class VolumeIdPathMapperException : SmmException
	{
		/// <summary>Default constructor</summary>
		public VolumeIdPathMapperException() { }
		/// <summary>Constructor</summary>
		/// <param name="msg">Exception description message</param>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "msg")]
		public VolumeIdPathMapperException(string msg) : base(msg) { }
		/// <summary>Constructor</summary>
		/// <param name="msg">Exception description message</param>
		/// <param name="ex">Inner exception</param>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "msg")]
		public VolumeIdPathMapperException(string msg, Exception ex) : base(msg, ex) { }
		/// <summary>Constructor</summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		protected VolumeIdPathMapperException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
