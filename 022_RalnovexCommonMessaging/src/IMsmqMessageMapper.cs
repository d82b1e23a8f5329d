using System.Messaging;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Defines methods for mapping between message types that are visible to
    /// users of this library. The user can use this interface to provide custom 
    /// message mapping logic which will override the default message mapping logic.
    /// </summary>
    public interface IMsmqMessageMapper
    {
        /// <summary>
        /// Maps a message <paramref name="message"/> to a <paramref name="msmqMessage"/> of type <see cref="Message"/>.
        /// </summary>
        /// <param name="message">The source message to map from.</param>
        /// <param name="msmqMessage">The destination message to map to.</param>
        void MapMsmqMessage<TMessage>(TMessage message, Message msmqMessage);
    }
}
