// SNMP messages of the SNMP library stand-in (see Ber.cs): v1 and v2c with a community, v3 with the
// user-based security model (Security.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3,
    }

    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5,
        NoAccess = 6,
        WrongType = 7,
        WrongLength = 8,
        WrongEncoding = 9,
        WrongValue = 10,
        NoCreation = 11,
        InconsistentValue = 12,
        ResourceUnavailable = 13,
        CommitFailed = 14,
        UndoFailed = 15,
        AuthorizationError = 16,
        NotWritable = 17,
        InconsistentName = 18,
    }

    [Flags]
    public enum Levels
    {
        None = 0,
        Authentication = 1,
        Privacy = 2,
        Reportable = 4,
    }

    /// <summary>
    /// The v3 message header: message id, maximum size, security level; the security model is USM.
    /// </summary>
    public sealed class Header
    {
        public static readonly Header Empty = new Header(Integer32.Zero, Integer32.Zero, Levels.None);

        public Header(Integer32 messageId, Integer32 maxMessageSize, Levels securityLevel)
        {
            MessageId = messageId.ToInt32();
            MaxSize = maxMessageSize.ToInt32();
            SecurityLevel = securityLevel;
        }

        public int MessageId { get; }

        public int MaxSize { get; }

        public Levels SecurityLevel { get; }

        internal ISnmpData ToSequence() => new Sequence(new ISnmpData[] { new Integer32(MessageId), new Integer32(MaxSize), new OctetString(new[] { (byte)SecurityLevel }), new Integer32(3) });
    }

    /// <summary>
    /// USM security parameters; for v1 and v2c only UserName is used, as the community.
    /// </summary>
    public sealed class SecurityParameters
    {
        public SecurityParameters(OctetString engineId, Integer32 engineBoots, Integer32 engineTime, OctetString userName, OctetString authenticationParameters, OctetString privacyParameters)
        {
            EngineId = engineId;
            EngineBoots = engineBoots;
            EngineTime = engineTime;
            UserName = userName;
            AuthenticationParameters = authenticationParameters;
            PrivacyParameters = privacyParameters;
        }

        public OctetString EngineId { get; }

        public Integer32 EngineBoots { get; }

        public Integer32 EngineTime { get; }

        public OctetString UserName { get; }

        public OctetString AuthenticationParameters { get; }

        public OctetString PrivacyParameters { get; }

        internal static SecurityParameters Community(OctetString community) => new SecurityParameters(OctetString.Empty, Integer32.Zero, Integer32.Zero, community, OctetString.Empty, OctetString.Empty);

        internal ISnmpData ToSequence() => new Sequence(new ISnmpData[] { EngineId, EngineBoots, EngineTime, UserName, AuthenticationParameters, PrivacyParameters });
    }

    public sealed class Scope
    {
        public Scope(ISnmpPdu pdu) : this(OctetString.Empty, OctetString.Empty, pdu)
        {
        }

        public Scope(OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu)
        {
            ContextEngineId = contextEngineId;
            ContextName = contextName;
            Pdu = pdu;
        }

        public OctetString ContextEngineId { get; }

        public OctetString ContextName { get; }

        public ISnmpPdu Pdu { get; }

        internal ISnmpData ToSequence() => new Sequence(new ISnmpData[] { ContextEngineId, ContextName, Pdu });
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    public interface ISnmpMessage
    {
        VersionCode Version { get; }

        Header Header { get; }

        SecurityParameters Parameters { get; }

        Scope Scope { get; }

        IPrivacyProvider Privacy { get; }

        byte[] ToBytes();
    }

    public abstract class SnmpMessage : ISnmpMessage
    {
        /// <summary>
        /// A v3 message to the engine of the report that discovery gave.
        /// </summary>
        private protected SnmpMessage(int messageId, OctetString userName, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : this(VersionCode.V3, new Header(new Integer32(messageId), new Integer32(maxMessageSize), Levels.Reportable | privacy.Level),
                new SecurityParameters(report.Parameters.EngineId, report.Parameters.EngineBoots, report.Parameters.EngineTime, userName, OctetString.Empty, OctetString.Empty),
                new Scope(report.Scope.ContextEngineId, contextName, pdu), privacy)
        {
        }

        private protected SnmpMessage(VersionCode version, Header header, SecurityParameters parameters, Scope scope, IPrivacyProvider privacy)
        {
            Version = version;
            Header = header;
            Parameters = parameters;
            Scope = scope;
            Privacy = privacy ?? DefaultPrivacyProvider.DefaultPair;
        }

        public VersionCode Version { get; }

        public Header Header { get; }

        public SecurityParameters Parameters { get; }

        public Scope Scope { get; }

        public IPrivacyProvider Privacy { get; }

        private byte[] bytes;

        /// <summary>
        /// The message's encoding; for v3 with privacy the scoped PDU is encrypted (with a new salt,
        /// so the bytes are made once), with authentication the digest is computed over the
        /// whole message with its digest field zeroed.
        /// </summary>
        public byte[] ToBytes()
        {
            if (bytes != null)
            {
                return bytes;
            }

            if (Version != VersionCode.V3)
            {
                return bytes = new Sequence(new ISnmpData[] { new Integer32((int)Version), Parameters.UserName, Scope.Pdu }).ToBytes();
            }

            var scope = Scope.ToSequence();
            var privacyParameters = Parameters.PrivacyParameters;
            if ((Header.SecurityLevel & Levels.Privacy) != 0)
            {
                scope = new OctetString(Privacy.Encrypt(scope.ToBytes(), Parameters, out var salt));
                privacyParameters = new OctetString(salt);
            }

            var authenticate = (Header.SecurityLevel & Levels.Authentication) != 0;
            byte[] Encode(OctetString digest) => new Sequence(new[]
            {
                new Integer32(3), Header.ToSequence(),
                new OctetString(new SecurityParameters(Parameters.EngineId, Parameters.EngineBoots, Parameters.EngineTime, Parameters.UserName, digest, privacyParameters).ToSequence().ToBytes()),
                scope,
            }).ToBytes();
            bytes = Encode(authenticate ? new OctetString(new byte[12]) : Parameters.AuthenticationParameters);
            if (authenticate)
            {
                bytes = Encode(new OctetString(Privacy.AuthenticationProvider.ComputeHash(bytes, Parameters.EngineId.GetRaw())));
            }

            return bytes;
        }

        public override string ToString() => $"{GetType().Name} {Version} request {this.RequestId()}: {string.Join("; ", this.Variables())}";
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        /// <summary>
        /// This stub checks no argument; the library's community constructor throws
        /// ArgumentNullException for a null community or variable list and rejects VersionCode.V3.
        /// </summary>
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, Header.Empty, SecurityParameters.Community(community), new Scope(new GetRequestPdu(requestId, variables)), null)
        {
        }

        /// <summary>
        /// A v3 request, with the engine of the report that discovery gave.
        /// </summary>
        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(messageId, userName, contextName, new GetRequestPdu(requestId, variables), privacy, maxMessageSize, report)
        {
        }
    }

    public sealed class GetNextRequestMessage : SnmpMessage
    {
        /// <summary>
        /// The version argument is ignored, so the message is always v3, as in every report-based
        /// constructor here; the library rejects any version but V3 in these constructors.
        /// </summary>
        public GetNextRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(messageId, userName, contextName, new GetNextRequestPdu(requestId, variables), privacy, maxMessageSize, report)
        {
        }

        public GetNextRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, Header.Empty, SecurityParameters.Community(community), new Scope(new GetNextRequestPdu(requestId, variables)), null)
        {
        }
    }

    public sealed class GetBulkRequestMessage : SnmpMessage
    {
        public GetBulkRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, int nonRepeaters, int maxRepetitions, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(messageId, userName, contextName, new GetBulkRequestPdu(requestId, nonRepeaters, maxRepetitions, variables), privacy, maxMessageSize, report)
        {
        }

        public GetBulkRequestMessage(int requestId, VersionCode version, OctetString community, int nonRepeaters, int maxRepetitions, IList<Variable> variables)
            : base(version, Header.Empty, SecurityParameters.Community(community), new Scope(new GetBulkRequestPdu(requestId, nonRepeaters, maxRepetitions, variables)), null)
        {
            if (version == VersionCode.V1)
            {
                throw new NotSupportedException("SNMPv1 has no GetBulk.");
            }
        }
    }

    public sealed class SetRequestMessage : SnmpMessage
    {
        public SetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(messageId, userName, contextName, new SetRequestPdu(requestId, variables), privacy, maxMessageSize, report)
        {
        }

        /// <summary>
        /// As with GetRequestMessage, a null community or variable list and a V3 version pass
        /// unchecked here, where the library throws.
        /// </summary>
        public SetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, Header.Empty, SecurityParameters.Community(community), new Scope(new SetRequestPdu(requestId, variables)), null)
        {
        }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        internal ResponseMessage(VersionCode version, Header header, SecurityParameters parameters, Scope scope)
            : base(version, header, parameters, scope, null)
        {
        }

        public ErrorCode ErrorStatus => (ErrorCode)Scope.Pdu.ErrorStatus.ToInt32();

        public int ErrorIndex => Scope.Pdu.ErrorIndex.ToInt32();
    }

    public sealed class ReportMessage : SnmpMessage
    {
        /// <summary>
        /// The length argument is ignored in this stub; the library keeps it to encode the message
        /// with those length bytes.
        /// </summary>
        public ReportMessage(VersionCode version, Header header, SecurityParameters parameters, Scope scope, IPrivacyProvider privacy, byte[] length)
            : base(version, header, parameters, scope, privacy)
        {
        }
    }

    /// <summary>
    /// A message of another PDU type than the ones above (a request received, a trap).
    /// </summary>
    internal sealed class OtherMessage : SnmpMessage
    {
        public OtherMessage(VersionCode version, Header header, SecurityParameters parameters, Scope scope)
            : base(version, header, parameters, scope, null)
        {
        }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// The messages in a datagram.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length) => ParseMessages(buffer, index, length, DefaultPrivacyProvider.DefaultPair);

        /// <summary>
        /// The messages in a datagram; a v3 message is checked and decrypted with the user's
        /// privacy provider as its security level asks (a wrong digest throws).
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length, IPrivacyProvider privacy)
        {
            // One privacy provider serves every v3 message in the datagram; the library's parser
            // instead takes a user registry and looks up each message's provider by its user name.
            var messages = new List<ISnmpMessage>();
            for (var offset = index; offset < index + length;)
            {
                var start = offset;
                var (type, content) = Ber.Read(buffer, ref offset, index + length);
                if (type != SnmpType.Sequence)
                {
                    throw new SnmpException("An SNMP message is a sequence.");
                }

                var raw = new byte[offset - start];
                Array.Copy(buffer, start, raw, 0, raw.Length);
                messages.Add(Parse(Ber.ReadAll(content), raw, privacy));
            }

            return messages;
        }

        private static int IndexOf(byte[] bytes, byte[] part)
        {
            for (var i = 0; i + part.Length <= bytes.Length; i++)
            {
                if (part.Length > 0 && bytes.Skip(i).Take(part.Length).SequenceEqual(part))
                {
                    return i;
                }
            }

            return -1;
        }

        private static ISnmpMessage Parse(List<(SnmpType Type, byte[] Content)> fields, byte[] raw, IPrivacyProvider privacy)
        {
            var version = (VersionCode)new Integer32(fields[0].Content).ToInt32();
            Header header;
            SecurityParameters parameters;
            Scope scope;
            if (version == VersionCode.V3 && fields.Count == 4)
            {
                var headerFields = Ber.ReadAll(fields[1].Content);
                header = new Header(new Integer32(headerFields[0].Content), new Integer32(headerFields[1].Content), (Levels)headerFields[2].Content.FirstOrDefault());
                var usm = Ber.ReadAll(Ber.ReadAll(fields[2].Content)[0].Content);
                parameters = new SecurityParameters(new OctetString(usm[0].Content), new Integer32(usm[1].Content), new Integer32(usm[2].Content), new OctetString(usm[3].Content), new OctetString(usm[4].Content), new OctetString(usm[5].Content));
                if ((header.SecurityLevel & Levels.Authentication) != 0)
                {
                    var digest = parameters.AuthenticationParameters.GetRaw();
                    var at = IndexOf(raw, digest);
                    if (at >= 0)
                    {
                        Array.Clear(raw, at, digest.Length);
                    }

                    if (at < 0 || !privacy.AuthenticationProvider.ComputeHash(raw, parameters.EngineId.GetRaw()).SequenceEqual(digest))
                    {
                        throw new SnmpException("The message digest is wrong.");
                    }
                }

                var scopedPdu = fields[3];
                if ((header.SecurityLevel & Levels.Privacy) != 0)
                {
                    var decrypted = privacy.Decrypt(scopedPdu.Content, parameters);
                    var at = 0;
                    scopedPdu = Ber.Read(decrypted, ref at, decrypted.Length);
                }

                var scoped = Ber.ReadAll(scopedPdu.Content);
                scope = new Scope(new OctetString(scoped[0].Content), new OctetString(scoped[1].Content), (ISnmpPdu)DataFactory.Create(scoped[2].Type, scoped[2].Content));
            }
            else if ((version == VersionCode.V1 || version == VersionCode.V2) && fields.Count == 3)
            {
                header = Header.Empty;
                parameters = SecurityParameters.Community(new OctetString(fields[1].Content));
                scope = new Scope((ISnmpPdu)DataFactory.Create(fields[2].Type, fields[2].Content));
            }
            else
            {
                throw new SnmpException("Unsupported SNMP message version " + version);
            }

            switch (scope.Pdu.TypeCode)
            {
                case SnmpType.ResponsePdu: return new ResponseMessage(version, header, parameters, scope);
                case SnmpType.ReportPdu: return new ReportMessage(version, header, parameters, scope, null, null);
                // Any other PDU type becomes one generic internal message class in this stub,
                // whereas the library gives each PDU type its own message class, such as
                // GetRequestMessage or TrapV2Message.
                default: return new OtherMessage(version, header, parameters, scope);
            }
        }
    }

    public static class Messenger
    {
        public const int MaxMessageSize = 0xFFE3;
        private static int requestId = new Random().Next(1, int.MaxValue / 2);
        private static int messageId = new Random().Next(1, int.MaxValue / 2);

        public static int NextRequestId => Interlocked.Increment(ref requestId);

        public static int NextMessageId => Interlocked.Increment(ref messageId);
    }

    /// <summary>
    /// The agent answered with an error status.
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message, ISnmpMessage body) : base(message)
        {
            Body = body;
        }

        public ISnmpMessage Body { get; }
    }

    public static class SnmpMessageExtension
    {
        public static ISnmpPdu Pdu(this ISnmpMessage message) => message.Scope.Pdu;

        public static IList<Variable> Variables(this ISnmpMessage message) => message.Scope.Pdu.Variables;

        public static int RequestId(this ISnmpMessage message) => message.Scope.Pdu.RequestId.ToInt32();
    }
}
