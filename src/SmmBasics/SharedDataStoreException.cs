namespace Ellemex.Framework.SmmBasics
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.Serialization;

  /// <summary>
  /// This exception is thrown if there is a problem with with the shared data store
  /// e.g data has changed during read and rewritten.
  /// </summary>
  [Serializable]
  public class SharedDataStoreException : SmmException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SharedDataStoreException"/> class.
    /// </summary>
    public SharedDataStoreException()
      : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedDataStoreException"/> class.
    /// </summary>
    /// <param name="msg">The message.</param>
    [SuppressMessage(
      "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "msg")]
    public SharedDataStoreException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedDataStoreException"/> class.
    /// </summary>
    /// <param name="msg">The message.</param>
    /// <param name="ex">The ex.</param>
    [SuppressMessage(
      "Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "msg")]
    public SharedDataStoreException(string msg, Exception ex)
      : base(msg, ex)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedDataStoreException"/> class.
    /// </summary>
    /// <param name="info">
    /// The object that holds the serialized object data.
    /// </param>
    /// <param name="context">
    /// The contextual information about the source or destination.
    /// </param>
    protected SharedDataStoreException(SerializationInfo info, StreamingContext context) 
      : base(info, context)
    {
    }
  }
}
