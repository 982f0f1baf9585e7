/*
 * Defines an exception type with the four conventional constructors, each passing its message,
 * inner exception or serialization data unchanged to Exception, and adding no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Conference.Shared.Helpers
{
    public class DateOutOfRangeException : Exception
    {
        public DateOutOfRangeException()
        {
        }

        public DateOutOfRangeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Serialization infrastructure calls this constructor to rebuild the exception from stored
        /// data.
        /// </summary>
        protected DateOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public DateOutOfRangeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
