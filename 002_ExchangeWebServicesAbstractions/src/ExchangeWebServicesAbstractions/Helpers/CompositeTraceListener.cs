/*
 * Fans each EWS trace call out to a list of registered listeners, so the service's single
 * ITraceListener slot can feed several sinks. Adding, removing and tracing all lock the same list,
 * so registration can change while other threads are tracing.
 */
namespace ExchangeWebServicesAbstractions.Helpers
{
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Generic;

    public class CompositeTraceListener : ITraceListener
    {
        private readonly List<ITraceListener> _traceListeners =
            new List<ITraceListener>();

        public void AddTraceListener(ITraceListener traceListener)
        {
            if (traceListener == null)
            {
                throw new ArgumentNullException(nameof(traceListener));
            }

            lock (_traceListeners)
            {
                _traceListeners.Add(traceListener);
            }
        }

        /// <summary>
        /// Only the first matching registration is removed; a listener added twice stays registered
        /// once.
        /// </summary>
        public bool RemoveTraceListener(ITraceListener traceListener)
        {
            if (traceListener == null)
            {
                throw new ArgumentNullException(nameof(traceListener));
            }

            lock (_traceListeners)
            {
                return _traceListeners.Remove(traceListener);
            }
        }

        /// <summary>
        /// The explicit implementation makes Trace reachable only through an ITraceListener
        /// reference.
        /// </summary>
        void ITraceListener.Trace(string traceType, string traceMessage)
        {
            lock (_traceListeners)
            {
                foreach (var traceListener in _traceListeners)
                {
                    // A listener that throws is skipped without rethrowing, so the remaining
                    // listeners still receive the message.
                    try
                    {
                        traceListener.Trace(traceType, traceMessage);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
