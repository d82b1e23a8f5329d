using System;


using System.Messaging;


namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Enumerates message property categories for which messages are mapped from
    /// their MSMQ message counterparts.
    /// </summary>
    
    [Serializable, Flags]
    public enum MessagePropertyFilter
    {
        /// <summary>
        /// No message properties will be mapped.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Map properties from the <see cref="Message"/> header.
        /// </summary>
        Header = 1,
        
        /// <summary>
        /// Map properties from the <see cref="Message"/> body.
        /// </summary>
        Body = 2,
        
        /// <summary>
        /// Map all <see cref="Message"/> properties.
        /// </summary>
        All = Header | Body
    }
}
