using System;
using System.Runtime.Serialization;
using System.Security.Authentication;

namespace Ralnovex.Agent.Snmp;
/// <summary>
/// Exception thrown when no credential is matching
/// </summary>
[Serializable]
public class CredentialNotFoundException : InvalidCredentialException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CredentialNotFoundException" /> class.
    /// </summary>
    public CredentialNotFoundException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CredentialNotFoundException" /> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public CredentialNotFoundException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CredentialNotFoundException" /> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="inner">The inner exception.</param>
    public CredentialNotFoundException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CredentialNotFoundException" /> class with serialized data.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
    protected CredentialNotFoundException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
