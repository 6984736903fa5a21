/*
 * Exception raised when a MediaPath cannot be built or changed, for example for an invalid Windows
 * path, an unmappable URI or an append to a file; it supports binary serialization through the
 * protected constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Ellemex.Framework.SmmBasics
{
  [Serializable]
  public class MediaPathException : SmmException
  {
    public MediaPathException()
    {
    }

    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "msg")]
    public MediaPathException(string msg)
      : base(msg)
    {
    }

    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "msg")]
    public MediaPathException(string msg, Exception ex)
      : base(msg, ex)
    {
    }

    protected MediaPathException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
