/*
 * Defines an exception for a credential that cannot be found. It derives from
 * InvalidCredentialException, so handlers for that type also catch it. Every constructor only
 * passes its arguments to the base.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Authentication;

namespace Ralnovex.Agent.Modules.TechTest
{
    [Serializable]
    public class CredentialNotFoundException : InvalidCredentialException
    {
        public CredentialNotFoundException()
        {
        }

        public CredentialNotFoundException(string message)
            : base(message)
        {
        }

        public CredentialNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected CredentialNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
