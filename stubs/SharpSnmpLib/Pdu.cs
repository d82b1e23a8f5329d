// SNMP PDUs of the SNMP library stand-in (see Ber.cs).
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    public interface ISnmpPdu : ISnmpData
    {
        Integer32 RequestId { get; }

        Integer32 ErrorStatus { get; }

        Integer32 ErrorIndex { get; }

        IList<Variable> Variables { get; }
    }

    /// <summary>
    /// request-id, error-status (non-repeaters for GetBulk), error-index (max-repetitions) and the
    /// variable bindings, under the PDU's tag.
    /// </summary>
    public abstract class Pdu : ISnmpPdu
    {
        private protected Pdu(SnmpType typeCode, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables.ToList();
        }

        public SnmpType TypeCode { get; }

        public Integer32 RequestId { get; }

        public Integer32 ErrorStatus { get; }

        public Integer32 ErrorIndex { get; }

        public IList<Variable> Variables { get; }

        public byte[] ToBytes() => Ber.Encode(TypeCode, new ISnmpData[] { RequestId, ErrorStatus, ErrorIndex, new Sequence(Variables.Select(v => v.ToSequence())) });

        internal static ISnmpPdu Decode(SnmpType type, byte[] content)
        {
            var fields = Ber.ReadAll(content);
            if (fields.Count != 4 || fields[3].Type != SnmpType.Sequence)
            {
                throw new SnmpException("Unsupported PDU " + type);
            }

            var requestId = new Integer32(fields[0].Content).ToInt32();
            var status = new Integer32(fields[1].Content).ToInt32();
            var index = new Integer32(fields[2].Content).ToInt32();
            var variables = Ber.ReadAll(fields[3].Content).Select(binding =>
            {
                var pair = Ber.ReadAll(binding.Content);
                if (binding.Type != SnmpType.Sequence || pair.Count != 2 || pair[0].Type != SnmpType.ObjectIdentifier)
                {
                    throw new SnmpException("Bad variable binding.");
                }

                return new Variable(new ObjectIdentifier(pair[0].Content), DataFactory.Create(pair[1].Type, pair[1].Content));
            }).ToList();
            switch (type)
            {
                case SnmpType.GetRequestPdu: return new GetRequestPdu(requestId, variables);
                case SnmpType.GetNextRequestPdu: return new GetNextRequestPdu(requestId, variables);
                case SnmpType.GetBulkRequestPdu: return new GetBulkRequestPdu(requestId, status, index, variables);
                case SnmpType.SetRequestPdu: return new SetRequestPdu(requestId, variables);
                case SnmpType.ResponsePdu: return new ResponsePdu(requestId, (ErrorCode)status, index, variables);
                case SnmpType.ReportPdu: return new ReportPdu(requestId, (ErrorCode)status, index, variables);
                // Trap, inform and SNMPv1 trap PDUs, which SharpSnmpLib decodes, end here in an
                // SnmpException.
                default: throw new SnmpException("Unsupported PDU " + type);
            }
        }
    }

    public sealed class GetRequestPdu : Pdu
    {
        public GetRequestPdu(int requestId, IList<Variable> variables) : base(SnmpType.GetRequestPdu, requestId, 0, 0, variables)
        {
        }
    }

    public sealed class GetNextRequestPdu : Pdu
    {
        public GetNextRequestPdu(int requestId, IList<Variable> variables) : base(SnmpType.GetNextRequestPdu, requestId, 0, 0, variables)
        {
        }
    }

    public sealed class GetBulkRequestPdu : Pdu
    {
        public GetBulkRequestPdu(int requestId, int nonRepeaters, int maxRepetitions, IList<Variable> variables)
            : base(SnmpType.GetBulkRequestPdu, requestId, nonRepeaters, maxRepetitions, variables)
        {
        }
    }

    public sealed class SetRequestPdu : Pdu
    {
        public SetRequestPdu(int requestId, IList<Variable> variables) : base(SnmpType.SetRequestPdu, requestId, 0, 0, variables)
        {
        }
    }

    public sealed class ResponsePdu : Pdu
    {
        public ResponsePdu(int requestId, ErrorCode errorStatus, int errorIndex, IList<Variable> variables)
            : base(SnmpType.ResponsePdu, requestId, (int)errorStatus, errorIndex, variables)
        {
        }
    }

    public sealed class ReportPdu : Pdu
    {
        public ReportPdu(int requestId, ErrorCode errorStatus, int errorIndex, IList<Variable> variables)
            : base(SnmpType.ReportPdu, requestId, (int)errorStatus, errorIndex, variables)
        {
        }
    }
}
