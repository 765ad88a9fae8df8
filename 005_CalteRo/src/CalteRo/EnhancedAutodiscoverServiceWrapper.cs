/*
 * Wraps an autodiscover service so that every Execute runs through an
 * AutodiscoverServiceRequestExecutor, with its retries and version switching. The constructor also
 * attaches a composite trace listener whose logging listener is active only while LoggingEnabled
 * is true. The executor calls UpdateExchangeVersion to replace the underlying service with one
 * built for another version.
 */
using System;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using CalteRo.Ews;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    public class EnhancedAutodiscoverServiceWrapper : AutodiscoverServiceWrapper
    {
        private readonly AutodiscoverService _service;

        public bool LoggingEnabled { get; set; }

        private readonly CompositeTraceListener _traceListeners = new CompositeTraceListener();

        public EnhancedAutodiscoverServiceWrapper(AutodiscoverService service) : base(service)
        {
            _service = service;
            // The lambda reads LoggingEnabled on each trace, so toggling it needs no
            // re-registration.
            _traceListeners.AddTraceListener(new LoggingTraceListener(() => LoggingEnabled));
            _service.TraceListener = _traceListeners;
        }

        public bool RemoveTraceListener(ITraceListener traceListener)
        {
            return _traceListeners.RemoveTraceListener(traceListener);
        }

        /// <summary>
        /// Sealed, so subclasses change behaviour through GetRequestExectutor instead.
        /// </summary>
        protected override sealed T Execute<T>(Func<T> action)
        {
            return GetRequestExectutor().Execute(action);
        }

        protected virtual AutodiscoverServiceRequestExecutor GetRequestExectutor()
        {
            // A new executor per call, so InitialNumberOfRetries starts at 5 on every call.
            return new AutodiscoverServiceRequestExecutor(this);
        }

        internal void UpdateExchangeVersion(ExchangeVersion version)
        {
            // Settings are copied from the original service before SetService swaps the new
            // instance into the base wrapper.
            var service = new AutodiscoverService(version);
            HelperExtensions.CopyPropertiesTo(_service, service);
            SetService(service);
        }
    }
}
