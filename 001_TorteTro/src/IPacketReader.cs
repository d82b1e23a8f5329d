/*
 * Reads a packet's header first, which each flow set read takes, then its flow sets against known
 * templates.
 */
namespace TorteTro
{
    public interface IPacketReader
    {
        int Position { get; set; }

        bool IsEndOfStream { get; }

        Header ReadHeader();

        FlowSet ReadFlowSet(Header packetHeader, TemplateDictionary templates);

        DataValue ReadDataValue(Field field);
    }
}
