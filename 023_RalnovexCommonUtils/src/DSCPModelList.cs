/*
 * Supplies a fixed catalogue of DSCP classes and IP Precedence levels, each with an Id, a label
 * and a PollValue.
 */
using System.Collections.Generic;

namespace Ralnovex.Common.Utils
{
    public static class DSCPModelList
    {
        /// <summary>
        /// A new list is built on every read, so callers may add, remove or edit entries without
        /// affecting other callers, at the cost of fresh allocations each time.
        /// </summary>
        public static List<DSCPModel> Entries 
        {
            get 
            {
                // PollValue is the value in the IP type-of-service byte: the six-bit DSCP code
                // shifted left by two (AF11 is 10, giving 40) or the three-bit precedence shifted
                // left by five (precedence 3 gives 96). Values such as 0, 32 and 224 appear in
                // both groups, so a lookup by PollValue can match two entries, and the DSCP entry
                // comes first. Ids are not contiguous, so they should not be used as list indexes.
                return new List<DSCPModel>() 
                {
                    new DSCPModel { Id = 1, Description = "Default", PollValue = 0 },
                    new DSCPModel { Id = 2, Description = "DSCP CS1", PollValue = 32 },
                    new DSCPModel { Id = 3, Description = "DSCP AF11", PollValue = 40 },
                    new DSCPModel { Id = 4, Description = "DSCP AF12", PollValue = 48 },
                    new DSCPModel { Id = 5, Description = "DSCP AF13", PollValue = 56 },
                    new DSCPModel { Id = 6, Description = "DSCP CS2", PollValue = 64 },
                    new DSCPModel { Id = 7, Description = "DSCP AF21", PollValue = 72 },
                    new DSCPModel { Id = 8, Description = "DSCP AF22", PollValue = 80 },
                    new DSCPModel { Id = 9, Description = "DSCP AF23", PollValue = 88 },
                    new DSCPModel { Id = 10, Description = "DSCP CS3", PollValue = 96 },
                    new DSCPModel { Id = 11, Description = "DSCP AF31", PollValue = 104 },
                    new DSCPModel { Id = 12, Description = "DSCP AF32", PollValue = 112 },
                    new DSCPModel { Id = 13, Description = "DSCP AF33", PollValue = 120 },
                    new DSCPModel { Id = 14, Description = "DSCP CS4", PollValue = 128 },
                    new DSCPModel { Id = 15, Description = "DSCP AF41", PollValue = 136 },
                    new DSCPModel { Id = 16, Description = "DSCP AF42", PollValue = 144 },
                    new DSCPModel { Id = 17, Description = "DSCP AF43", PollValue = 152 },
                    new DSCPModel { Id = 18, Description = "DSCP CS5", PollValue = 160 },
                    new DSCPModel { Id = 19, Description = "DSCP EF", PollValue = 184 },
                    new DSCPModel { Id = 20, Description = "DSCP CS6", PollValue = 192 },
                    new DSCPModel { Id = 21, Description = "DSCP CS7", PollValue = 224 },
                    new DSCPModel { Id = 23, Description = "IP Precedence 0", PollValue = 0 },
                    new DSCPModel { Id = 24, Description = "IP Precedence 1", PollValue = 32 },
                    new DSCPModel { Id = 25, Description = "IP Precedence 2", PollValue = 64 },
                    new DSCPModel { Id = 26, Description = "IP Precedence 3", PollValue = 96 },
                    new DSCPModel { Id = 27, Description = "IP Precedence 4", PollValue = 128 },
                    new DSCPModel { Id = 28, Description = "IP Precedence 5", PollValue = 160 },
                    new DSCPModel { Id = 29, Description = "IP Precedence 6", PollValue = 192 },
                    new DSCPModel { Id = 30, Description = "IP Precedence 7", PollValue = 224 }
                };
            }
        }
    }
}
