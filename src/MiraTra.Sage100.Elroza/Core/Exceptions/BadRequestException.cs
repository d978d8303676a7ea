/*
 * Declares an exception type that adds nothing beyond its own type; each of its four constructors
 * passes straight to the matching base Exception constructor.
 */
namespace MiraTra.Sage100.Elroza.Core.Exceptions
{
  using System;
  using System.Runtime.Serialization;

  public class BadRequestException : Exception
  {
    public BadRequestException()
      : base()
    {
    }
    public BadRequestException(string message) : base(message)
    {
    }

    public BadRequestException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected BadRequestException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
