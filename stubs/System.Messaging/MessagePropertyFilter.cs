// Part of the System.Messaging stand-in (see MessageQueue.cs). The store always reads whole
// messages; the filter is kept for the callers that set it.
namespace System.Messaging
{
    public class MessagePropertyFilter
    {
        public bool Id { get; set; } = true;

        public bool LookupId { get; set; } = true;

        public bool AppSpecific { get; set; } = true;

        public bool Extension { get; set; } = true;

        public bool Body { get; set; } = true;

        public bool Label { get; set; } = true;

        public void ClearAll()
        {
            Id = LookupId = AppSpecific = Extension = Body = Label = false;
        }
    }
}
