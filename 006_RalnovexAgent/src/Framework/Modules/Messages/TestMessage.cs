using System;

namespace Ralnovex.Agent.Framework.Modules.Messages {
    /// <summary>
    /// Represents a test message content.
    /// </summary>
    [Serializable]
    public sealed class TestMessage {
        public TestMessage() {
            // A fresh identifier and UTC creation time let a returned test message be matched to
            // the one sent.
            Identifier = Guid.NewGuid();
            // SpecifyKind makes the UTC kind explicit.
            Created = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
        }

        public DateTime Created { get; private set; }

        public Guid Identifier { get; private set; }

        /// <summary>
        /// The result of testing. True if no errors, false otherwise.
        /// </summary>
        public bool Result { get; set; }
    }
}
