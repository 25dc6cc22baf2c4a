/*
 * Event arguments that carry nothing beyond the event id they are given.
 */
using System;

namespace Core.Events
{
    public class SimpleEventArgs : BaseEventArgs
    {
        public SimpleEventArgs(Guid eventId) : base(eventId) { }
    }
}
