/*
 * Event arguments that carry a settable Guid EventId.
 */
using System;

namespace Core.Events
{
    public interface IBaseEventArgs
    {
        Guid EventId { get; set; }
    }
}
