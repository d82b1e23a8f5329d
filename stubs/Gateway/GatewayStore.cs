// Part of the gateway stand-in (see GatewayServer.cs): what it keeps, as files in one folder so
// that the server and the command line share it. agents/<name>.json holds an agent's activation
// code, display name and HMAC key; outbox/<name>/<id>.env the envelopes waiting for the agent;
// inbox/<name>/<id>.env what the agent posted. An .env file is the HTTP content of one envelope:
// its content type and disposition headers, a blank line, then the body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Http;
using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Gateway.StandIn
{
    internal sealed class AgentRecord
    {
        public string Name { get; set; }

        public string ActivationCode { get; set; }

        public string DisplayName { get; set; }

        public string HmacKey { get; set; }
    }

    internal sealed class GatewayStore
    {
        private static long lastId;

        public GatewayStore(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "agents"));
        }

        public string Folder { get; }

        public AgentRecord FindAgent(string name)
        {
            var file = Path.Combine(Folder, "agents", (name ?? string.Empty).ToUpperInvariant() + ".json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<AgentRecord>(File.ReadAllText(file)) : null;
        }

        public void SaveAgent(AgentRecord agent)
        {
            File.WriteAllText(Path.Combine(Folder, "agents", agent.Name.ToUpperInvariant() + ".json"), JsonConvert.SerializeObject(agent, Formatting.Indented));
        }

        public void Queue(string agentName, IMessageEnvelope envelope)
        {
            Write(Box("outbox", agentName), new MessageEnvelopeContent(envelope));
        }

        public void Record(string agentName, HttpContent content)
        {
            Write(Box("inbox", agentName), content);
        }

        /// <summary>
        /// The ids and envelopes of a box, oldest first; only those with an id above after.
        /// </summary>
        public IList<KeyValuePair<long, IMessageEnvelope>> Read(string box, string agentName, long after = 0)
        {
            var result = new List<KeyValuePair<long, IMessageEnvelope>>();
            foreach (var file in Directory.GetFiles(Box(box, agentName), "*.env").OrderBy(file => file))
            {
                if (long.Parse(Path.GetFileNameWithoutExtension(file)) <= after)
                {
                    continue;
                }

                var content = Load(file);
                foreach (var envelope in content.ReadAsMessageEnvelopesAsync().GetAwaiter().GetResult())
                {
                    result.Add(new KeyValuePair<long, IMessageEnvelope>(long.Parse(Path.GetFileNameWithoutExtension(file)), envelope));
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the outbox envelopes up to and including the id, which the agent has received.
        /// </summary>
        public void Acknowledge(string agentName, long lastReceived)
        {
            foreach (var file in Directory.GetFiles(Box("outbox", agentName), "*.env"))
            {
                if (long.Parse(Path.GetFileNameWithoutExtension(file)) <= lastReceived)
                {
                    File.Delete(file);
                }
            }
        }

        private string Box(string box, string agentName)
        {
            var folder = Path.Combine(Folder, box, agentName.ToUpperInvariant());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void Write(string folder, HttpContent content)
        {
            var body = content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            var id = NextId();
            var temporary = Path.Combine(folder, id + ".tmp");
            using (var stream = File.Create(temporary))
            {
                var head = Encoding.UTF8.GetBytes("Content-Type: " + content.Headers.ContentType + "\r\nContent-Disposition: " + content.Headers.ContentDisposition + "\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }

            File.Move(temporary, Path.Combine(folder, id.ToString("D20") + ".env"));
        }

        private static HttpContent Load(string file)
        {
            var data = File.ReadAllBytes(file);
            var text = Encoding.UTF8.GetString(data);
            var end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var headLength = Encoding.UTF8.GetByteCount(text.Substring(0, end + 4));
            var content = new ByteArrayContent(data, headLength, data.Length - headLength);
            foreach (var line in text.Substring(0, end).Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                var colon = line.IndexOf(':');
                content.Headers.TryAddWithoutValidation(line.Substring(0, colon), line.Substring(colon + 1).Trim());
            }

            return content;
        }

        private static long NextId()
        {
            while (true)
            {
                var last = Interlocked.Read(ref lastId);
                var next = Math.Max(DateTime.UtcNow.Ticks, last + 1);
                if (Interlocked.CompareExchange(ref lastId, next, last) == last)
                {
                    return next;
                }
            }
        }
    }
}
