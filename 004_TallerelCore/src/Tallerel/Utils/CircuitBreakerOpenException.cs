using System;
using System.Runtime.Serialization;

namespace Tallerel.Utils
{
    /// <summary>
    /// Thrown instead of calling a service whose circuit breaker is open (it failed too often lately);
    /// <see cref="Exception.InnerException"/> is the failure that opened it.
    /// </summary>
    [Serializable]
    public class CircuitBreakerOpenException : Exception
    {
        /// <summary>
        /// The default message states only that the breaker is open; there is no inner exception.
        /// </summary>
        public CircuitBreakerOpenException()
            : base("The circuit breaker is open.")
        {
        }

        public CircuitBreakerOpenException(string message)
            : base(message)
        {
        }

        public CircuitBreakerOpenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor rebuilds the exception when it is deserialized, so [Serializable] only
        /// works while it exists.
        /// </summary>
        protected CircuitBreakerOpenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
