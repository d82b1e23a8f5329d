using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Ralnovex.Agent.Snmp
{
    /// <inheritdoc />
    public class SnmpProxySupport : ISnmpProxySupport
    {
        public const char AgentProxySeparator = '#';
        public const char IpAddressPortSeparator = ':';
        private static readonly string snmpv3ProxyDetailsDecodeKey;

        /// <summary>
        /// Base64 encoded key for encrypting message contents passed across network as part of Proxy support (SNMPv3 network comms encryption)
        /// </summary>
        public const string Base64EncodedV3Key = "UExBQ0VIT0xERVI=";

        private static readonly SecurityParameters defaultSecurityParams = new SecurityParameters(OctetString.Empty, Integer32.Zero, Integer32.Zero,
            OctetString.Empty, OctetString.Empty, OctetString.Empty);

        static SnmpProxySupport()
        {
            // The decoded bytes are read as ASCII and serve as the repeating XOR key in
            // DecodeEncodeProxyDetails.
            var key = Convert.FromBase64String(Base64EncodedV3Key);
            snmpv3ProxyDetailsDecodeKey = Encoding.ASCII.GetString(key);
        }

        public byte[] RemoveSnmpProxyDetailsFromNetworkPacket(byte[] originalBytes, int encryptedAgentInfoLen)
        {
            var original = AsnSupportUtils.AsnSequenceDecodeRaw(originalBytes);
            // Maybe if snmpv3 >> 127 encoding uses more than 2 bytes (corrected lower MTU limit to account for this in config)
            var headerLen = AsnSupportUtils.AsnGetHeaderLength(encryptedAgentInfoLen);
            // This strips the trailing proxy block, meaning its content plus its ASN
            // tag-and-length header. With a 20-byte content and a 2-byte header, 22 bytes are
            // dropped from the end. It only works because the block is appended last.
            var newLen = original.Length - encryptedAgentInfoLen - headerLen;
            var newData = new byte[newLen];
            Array.Copy(original, newData, newLen);
            var final = AsnSupportUtils.AsnSequenceEncode(newData);

            return final;
        }

        public ISnmpMessage GetSnmpMessageHandler(ISnmpMessage sourceMessage, Binding binding)
        {
                    // may or may not be supporting the Proxy handling on source/target 
                    // this is support on the sending agent, which uses a wrapper to set some re-direction bytes onto the end of the snmp message request
                    // the Snmp Library checks that the remaining bytes in the packet actually contains an Snmp request and so it throws an error if we modify the Snmp message contents
                    // we therefore use the wrapper to modify the retrieved packet chunks from underlying Snmp request before forwarding to the actual network endpoint

                    if (binding.SnmpProxyRedirectData.HasProxyRedirectData())
                    {
                        // Passing this instance makes the wrapper's ToBytes append the proxy block
                        // through this same class.
                        var ret = new SnmpMessageWrapperProxy(sourceMessage, binding.SnmpProxyRedirectData, this);
                        return ret;
                    }
                    else
                    {
                        return sourceMessage;
                    }
        }

        public (SnmpProxyRedirect redirectInfo, int encryptedContentsLen) DecodeProxyDetails(OctetString encryptedAgentInfo)
        {
            // XOR with the same key is its own inverse, so one helper both encodes and decodes.
            var decode = DecodeEncodeProxyDetails(encryptedAgentInfo.ToString(Encoding.ASCII), snmpv3ProxyDetailsDecodeKey);
            var numBytes = encryptedAgentInfo.GetRaw().Length;

            // possible encyrpted data is port info too
            int port = SnmpProxyRedirect.UdpProxyDefaultTargetPort;
            var parts = decode.Split(AgentProxySeparator);
            // There must be exactly one '#' between agent name and address. 127 is the largest
            // length that a single short-form BER length byte can hold.
            if (parts.Length != 2 || numBytes > 127)
            {
                throw new FormatException("Snmp Nimbrel proxy details are not the correct format (either not two parts, or overall length > 127 in call to : DecodeProxyDetails/" + decode + ").");
            }
            var agentName = parts[0];
            var destAddress = parts[1];

            // check if port included
            if (parts[1].Contains(IpAddressPortSeparator))
            {
                var partsx = parts[1].Split(IpAddressPortSeparator);
                if (partsx.Length != 2)
                {
                    throw new FormatException("Snmp Nimbrel proxy Server Address details are not the correct format (port separator detected but more than two parts : " + decode + ").");
                }
                // Ports must lie in 1 to 65535; zero, negative or non-numeric values throw.
                if (!int.TryParse(partsx[1], out var portx) || portx < 1 || portx > IPEndPoint.MaxPort)
                {
                    throw new FormatException("Snmp Nimbrel proxy Server Address Port details are not the correct format (port number must be between 1 and 65535 : " + decode + ").");
                }
                destAddress = partsx[0];
                port = portx;
            }

            var result = (new SnmpProxyRedirect(agentName, destAddress, port), numBytes);
            return result;
        }

        /// <summary>
        /// Encodes the SNMP proxy details onto an Octet-String object, which can then be added to a message
        /// </summary>
        /// <param name="redirectTo"></param>
        /// <returns></returns>
        public byte[] AgentAsnEncodeData(SnmpProxyRedirect redirectTo)
        {
            // The port is always written, even the default, for example "name#device:161".
            string details = redirectTo.AgentName + AgentProxySeparator + redirectTo.TargetDevice + IpAddressPortSeparator + redirectTo.TargetDevicePort.ToString();
            string agentDetails = DecodeEncodeProxyDetails(details, snmpv3ProxyDetailsDecodeKey);
            var v3ProxyRedirectHeader = AsnSupportUtils.AsnOctetStringEncode(Encoding.ASCII.GetBytes(agentDetails));
            return v3ProxyRedirectHeader;
        }

        public byte[] AppendSnmpProxyDetailsToNetworkPacket(byte[] originalBytes, SnmpProxyRedirect redirectTo)
        {
            var proxyDetails = AgentAsnEncodeData(redirectTo);
            var original = AsnSupportUtils.AsnSequenceDecodeRaw(originalBytes);
            // The proxy block becomes the last element of the outer sequence, after the unchanged
            // original content. RemoveSnmpProxyDetailsFromNetworkPacket relies on that position.
            var newData = new byte[original.Length + proxyDetails.Length];
            Array.Copy(original, newData, original.Length);
            Array.Copy(proxyDetails, 0, newData, original.Length, proxyDetails.Length);
            var final = AsnSupportUtils.AsnSequenceEncode(newData);
            return final;
        }

        /// <summary>
        /// Gets synchronize request.
        /// </summary>
        /// <param name="binding">The binding whose credential user name is used.</param>
        /// <returns>
        /// The synchronize request.
        /// </returns>
        public ISnmpMessage CreateSynchRequest(Binding binding)
        {
            var requestId = Messenger.NextRequestId;
            var messageId = Messenger.NextMessageId;
            // A null binding or null Security gives an empty user name.
            var user = new OctetString(binding?.Security?.Credential.UserName ?? string.Empty);

            var (header, scope) = MakeDefaultHeaderAndScope(requestId, messageId);

            // The security parameters use an empty engine ID and zero boots and time, as in SNMPv3
            // engine discovery.
            var report = new ReportMessage(Lextm.SharpSnmpLib.VersionCode.V3, header, defaultSecurityParams,
                scope, DefaultPrivacyProvider.DefaultPair, null);

            var request = new GetRequestMessage(Lextm.SharpSnmpLib.VersionCode.V3, messageId, requestId, user, OctetString.Empty, new System.Collections.Generic.List<Lextm.SharpSnmpLib.Variable>(), DefaultPrivacyProvider.DefaultPair, Messenger.MaxMessageSize, report);

            return request;
        }

        // helper to encode/decode the proxy server details before/after transmission over network
        // very weak - just xor against a key - enough to hide it from the prying eyes of a passing management server (includes target device for proxy)
        static string DecodeEncodeProxyDetails(string agentData, string key)
        {
            var keyBytes = Encoding.ASCII.GetBytes(key);
            var dataBytes = agentData.ToCharArray();
            for (int i = 0; i < dataBytes.Length; i++)
            {
                // The key repeats every keyBytes.Length characters, and applying the helper twice
                // restores the input.
                dataBytes[i] = (char)(dataBytes[i] ^ keyBytes[i % keyBytes.Length]);
            }

            return new string(dataBytes);
        }

        private static (Header header, Scope scope) MakeDefaultHeaderAndScope(int requestId, int messageId)
        {
            // The header is reportable only, with no authentication or privacy flags set.
            var header = new Header(new Integer32(messageId), new Integer32(Messenger.MaxMessageSize), Levels.Reportable);
            var scope = new Scope(OctetString.Empty, OctetString.Empty, new Lextm.SharpSnmpLib.GetRequestPdu(requestId, new System.Collections.Generic.List<Lextm.SharpSnmpLib.Variable>()));
            return (header, scope);
        }
    }
}
