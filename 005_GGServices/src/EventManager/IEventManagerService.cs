using System;
using GG.Models.Eventing;
using GG.Services.Socket.Server;

namespace GG.Services.EventManager
{
    /// <summary>
    /// Central bus for socket messages; MessageSent fires for each message sent through it.
    /// </summary>
    public interface IEventManagerService
    {
        event EventHandler<EventMessageSentEventArgs> MessageSent;

        /// <summary>
        /// Sends a message to all clients in the connection group
        /// </summary>
        /// <param name="message">The message being sent</param>
        /// <param name="skipClient">The client guid to not send messages to</param>
        void SendMessage(EventMessage message, ConnectionGroup connectionGroup, Guid skipClient = default);
    }
}
