using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using log4net;
using System;

namespace Ralnovex.Agent.Snmp
{
    /// SNMP Message wrapper use for processing SNMP messages, used to append/remove Proxy agent redirection information
    /// Each SNMP request/response actually exists of 2 parts:
    /// Header parameters with details on the Message Context and Security Parameters.
    /// And the temporary SNMP object space, holding Value Variables(varbinds),
    /// which the request-response operations access via names which positional instance suffics appended.
    public class SnmpMessageWrapperProxy : ISnmpMessage
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SnmpMessageWrapperProxy));

        private readonly ISnmpMessage cachedSnmpMessage;
        private readonly SnmpProxyRedirect snmpProxyRedirectInfo;
        private readonly ISnmpProxySupport snmpProxySupport;

        /// <summary>
        /// Instantiates an instance of the SnmpProxyMessageWrapper, which wraps the received Snmp Message and any Proxy details are encrypted within
        /// the Security Parameter bytes passed to it across the network (placed at start of netowkr packet)
        /// </summary>
        /// <param name="innerMessage">Message instance, cannot be null</param>
        /// <param name="proxyData">if not null the Proxy details to be redirected to (possibly defined in the Binding Security Credential data)</param>
        /// <param name="proxySupport">Proxy Message encoder/decoder  - cannot be null</param>
        public SnmpMessageWrapperProxy(ISnmpMessage innerMessage, SnmpProxyRedirect proxyData, ISnmpProxySupport proxySupport)
        {
            cachedSnmpMessage = innerMessage ?? throw new ArgumentNullException(nameof(innerMessage));
            snmpProxySupport = proxySupport ?? throw new ArgumentNullException(nameof(proxySupport));
            snmpProxyRedirectInfo = proxyData;
        }

        /// <summary>
        /// Every property forwards to the inner message; only the bytes from ToBytes differ.
        /// </summary>
        public VersionCode Version => cachedSnmpMessage.Version;
        public Header Header => cachedSnmpMessage.Header;
        public SecurityParameters Parameters => cachedSnmpMessage.Parameters;
        public Scope Scope => cachedSnmpMessage.Scope;
        public Lextm.SharpSnmpLib.Security.IPrivacyProvider Privacy => cachedSnmpMessage.Privacy;

        public byte[] ToBytes()
        {
            var packetChunks = cachedSnmpMessage.ToBytes();

            // This also returns false for null redirect data, so such a wrapper sends exactly the
            // inner message bytes.
            if (!snmpProxyRedirectInfo.HasProxyRedirectData())
                return packetChunks;    // nothing to do

            var result = snmpProxySupport.AppendSnmpProxyDetailsToNetworkPacket(packetChunks, snmpProxyRedirectInfo);
            if (logger.IsDebugEnabled)
            {
                // The packet is decoded again only when debug logging is on, to log the element
                // count of the outer sequence.
                var sequence = DataFactory.CreateSnmpData(result) as Sequence;
                logger.Debug($"Proxy snmpMessage Count: {sequence!.Length}");
            }
            return result;
        }

        public override string ToString()
        {
            return cachedSnmpMessage.ToString(); // avoids wrapper being treated as Record object and calling Count
        }
    }
}
