// Part of the System.Messaging stand-in (see MessageQueue.cs): a message and its file form.
using System.ComponentModel;
using System.IO;

namespace System.Messaging
{
    public class Message : Component
    {
        private static readonly TimeSpan infinite = TimeSpan.FromMilliseconds(uint.MaxValue);

        public string Id { get; internal set; } = string.Empty;

        public long LookupId { get; internal set; }

        public int AppSpecific { get; set; }

        public string Label { get; set; } = string.Empty;

        public byte[] Extension { get; set; } = new byte[0];

        public Stream BodyStream { get; set; }

        public TimeSpan TimeToBeReceived { get; set; } = infinite;

        public DateTime SentTime { get; internal set; }

        internal DateTime ExpiresUtc { get; set; } = DateTime.MaxValue;

        internal void Write(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(Id);
            writer.Write(LookupId);
            writer.Write(AppSpecific);
            writer.Write(Label ?? string.Empty);
            writer.Write(SentTime.Ticks);
            writer.Write(ExpiresUtc.Ticks);
            writer.Write(Extension?.Length ?? 0);
            writer.Write(Extension ?? new byte[0]);
            var body = new MemoryStream();
            if (BodyStream != null)
            {
                var position = BodyStream.CanSeek ? BodyStream.Position : 0;
                BodyStream.CopyTo(body);
                if (BodyStream.CanSeek)
                {
                    BodyStream.Position = position;
                }
            }

            writer.Write((int)body.Length);
            body.WriteTo(stream);
            writer.Flush();
        }

        internal static Message Read(Stream stream)
        {
            var reader = new BinaryReader(stream);
            var message = new Message
            {
                Id = reader.ReadString(),
                LookupId = reader.ReadInt64(),
                AppSpecific = reader.ReadInt32(),
                Label = reader.ReadString(),
                SentTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc),
                ExpiresUtc = new DateTime(reader.ReadInt64(), DateTimeKind.Utc),
            };
            message.Extension = reader.ReadBytes(reader.ReadInt32());
            message.BodyStream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()), false);
            return message;
        }
    }
}
