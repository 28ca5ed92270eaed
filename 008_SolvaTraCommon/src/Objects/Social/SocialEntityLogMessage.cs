/*
 * An immutable history line for one entity, stamped with a time.
 */
using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// A line of the history of one person (entity) in the social store.
    /// </summary>
    public sealed class SocialEntityLogMessage
    {
        /// <summary>
        /// Without an explicit time, the line is stamped with the current UTC time at the moment
        /// the object is built.
        /// </summary>
        public SocialEntityLogMessage(long entityId, string message)
            : this(entityId, message, DateTime.UtcNow)
        {
        }

        public SocialEntityLogMessage(long entityId, string message, DateTime time)
        {
            EntityId = entityId;
            Message = message;
            Time = time;
        }

        public long EntityId { get; private set; }

        public string Message { get; private set; }

        public DateTime Time { get; private set; }

        public override string ToString()
        {
            // The u format prints a sortable universal time without converting the value, so Time
            // must already be UTC, as the short constructor ensures.
            return string.Format("{0:u} [{1}] {2}", Time, EntityId, Message);
        }
    }
}
