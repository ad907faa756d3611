using GG.Models.Eventing;

namespace GG.Services.EventManager
{
    /// <summary>
    /// A message that went through the event bus: sent by a service, or received from a client.
    /// </summary>
    public class EventMessageSentEventArgs(EventMessage message) : EventArgs
    {
        public EventMessage Message { get; } = message;
    }
}
