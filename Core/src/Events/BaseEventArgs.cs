/*
 * Base event arguments holding an EventId; the parameterless constructor leaves it as Guid.Empty.
 */
using System;

namespace Core.Events
{
    public class BaseEventArgs : IBaseEventArgs
    {
        public Guid EventId { get; set; }

        public BaseEventArgs() { }

        public BaseEventArgs(Guid eventId)
        {
            this.EventId = eventId;
        }
    }
}
