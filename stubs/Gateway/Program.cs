// The gateway stand-in's command line (see GatewayServer.cs):
//   serve [--url http://127.0.0.1:8780/] [--instance NAME] [--relay https://localhost:443/] [--snmp-proxy PORT]
//                                                            run the gateway (and the poller's server,
//                                                            and the SNMP proxy: see SnmpProxy.cs)
//   register [AGENT] [--display NAME]                        issue an activation code
//   send AGENT DESTINATION TYPE [JSON] [--from MODULE]       queue an envelope for the agent (an object
//                                                            field takes "$type" for its class; members
//                                                            by their data-contract names, no constructor
//                                                            needed, an IP address as its text)
//   list AGENT                                               show what the agent posted
// The data folder is --data DIR, or GATEWAY_DATA, default /var/tmp/ralnovex-gateway.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Ralnovex.Agent;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Security;

namespace Ralnovex.Gateway.StandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var words = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--", StringComparison.Ordinal) && i + 1 < args.Length)
                {
                    options[args[i].Substring(2)] = args[++i];
                }
                else
                {
                    words.Add(args[i]);
                }
            }

            var data = options.TryGetValue("data", out var folder) ? folder
                : Environment.GetEnvironmentVariable("GATEWAY_DATA") ?? "/var/tmp/ralnovex-gateway";
            var store = new GatewayStore(data);
            switch (words.FirstOrDefault())
            {
                case "serve":
                    using (var stop = new CancellationTokenSource())
                    {
                        Console.CancelKeyPress += (sender, e) =>
                        {
                            e.Cancel = true;
                            stop.Cancel();
                        };
                        if (options.TryGetValue("snmp-proxy", out var proxyPort))
                        {
                            new SnmpProxy(store).Start(int.Parse(proxyPort), stop.Token);
                        }

                        new GatewayServer(store, options.TryGetValue("instance", out var instance) ? instance : "gateway-standin")
                            .Run(options.TryGetValue("url", out var url) ? url : "http://127.0.0.1:8780/", options.TryGetValue("relay", out var relay) ? relay : null, stop.Token);
                    }

                    return 0;
                case "register":
                    var code = words.Count > 1
                        ? ActivationCode.Create(words[1], new PasswordGenerator())
                        : ActivationCode.Create(new PasswordGenerator());
                    var agent = store.FindAgent(code.AgentName.Name) ?? new AgentRecord { Name = code.AgentName.Name };
                    agent.ActivationCode = code.ToString();
                    agent.DisplayName = options.TryGetValue("display", out var display) ? display : agent.DisplayName;
                    agent.HmacKey = null;
                    store.SaveAgent(agent);
                    Console.WriteLine(code);
                    return 0;
                case "send" when words.Count >= 4:
                    var type = Type.GetType(words[3], true);
                    var content = JsonConvert.DeserializeObject(words.Count > 4 ? words[4] : "{}", type, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ContractResolver = new ContentContractResolver(), Converters = { new IPAddressConverter() } });
                    var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(content);
                    envelope.Header.Source = AgentUri.CreateGatewayUri(new GatewayName("standin"), new ModuleName(options.TryGetValue("from", out var from) ? from : "Gateway", new Version(8, 2, 0, 0)));
                    envelope.Header.Destination = words[2] == "none" ? null : AgentUri.Parse(words[2]);
                    store.Queue(words[1], envelope);
                    Console.WriteLine("Queued {0} for {1}: {2}", type.Name, words[1], envelope.Header.Identifier);
                    return 0;
                case "list" when words.Count >= 2:
                    foreach (var received in store.Read("inbox", words[1]))
                    {
                        var header = received.Value.Header;
                        string shown;
                        if (!MessageEnvelopeFactory.Default.TryGetContentType(received.Value, out var contentType))
                        {
                            shown = "(" + header.MediaType + ")";
                        }
                        else if (received.Value.ContentStream == null || received.Value.ContentStream.Length == 0)
                        {
                            shown = "(no content)";
                        }
                        else
                        {
                            try
                            {
                                shown = JsonConvert.SerializeObject(typeof(MessageEnvelopeFactory).GetMethod(nameof(MessageEnvelopeFactory.ReadContentAs)).MakeGenericMethod(contentType).Invoke(MessageEnvelopeFactory.Default, new object[] { received.Value }), new IPAddressConverter());
                            }
                            catch (Exception ex)
                            {
                                shown = "(" + received.Value.ContentStream.Length + " bytes, not shown: " + (ex.InnerException ?? ex).Message + ")";
                            }
                        }

                        Console.WriteLine("{0} {1} -> {2} cid={3} {4} {5}", received.Key, header.Source, header.Destination, header.CorrelationIdentifier, contentType?.Name, shown);
                    }

                    return 0;
                default:
                    Console.Error.WriteLine("Usage: serve [--url URL] [--instance NAME] [--relay URL] [--snmp-proxy PORT] | register [AGENT] [--display NAME] | send AGENT DESTINATION TYPE [JSON] [--from MODULE] | list AGENT   (--data DIR)");
                    return 2;
            }
        }

        /// <summary>
        /// Fills a content as the agent's serialisers do: an object with no constructor that
        /// Json.NET can use (none without parameters and not just one with) is made without one,
        /// and a property with a private setter is set.
        /// </summary>
        private sealed class ContentContractResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && contract.CreatorParameters.Count == 0 && !objectType.IsAbstract)
                {
                    contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
                }

                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Writable |= (member as PropertyInfo)?.GetSetMethod(true) != null;
                return property;
            }
        }

        /// <summary>
        /// An IP address as its text.
        /// </summary>
        private sealed class IPAddressConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(IPAddress).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.Value == null ? null : IPAddress.Parse((string)reader.Value);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value.ToString());
        }
    }
}
