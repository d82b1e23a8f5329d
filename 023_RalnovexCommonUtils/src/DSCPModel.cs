/*
 * A plain record that pairs an Id and a label with a poll value.
 */
namespace Ralnovex.Common.Utils
{
    public class DSCPModel
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public int PollValue { get; set; }
    }
}
