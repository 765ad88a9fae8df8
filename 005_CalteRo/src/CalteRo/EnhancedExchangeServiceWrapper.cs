/*
 * Wraps an EWS ExchangeService so that each request runs through an
 * EnhancedExchangeServiceRequestExecutor, with a composite trace listener installed on the
 * underlying service at construction. Each Execute call attaches a temporary request listener. It
 * refuses calls for mailboxes already recorded as non-existent, and it logs the captured request
 * if the call does not complete. FindAppointments splits a calendar view, pages through the
 * results and adapts to find-count throttling limits, then removes duplicates. Raw responses
 * traced as EwsResponse are kept for GetLastResponse and raised through OnSoapResponseReceived,
 * which the streaming connection wrappers created here listen to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tallerel;
using CalteRo.Internal;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions.Helpers;
using CalteRo.Ews;
using DateTime = System.DateTime;
using SyreTor.Reflection;
using CalendarView = Microsoft.Exchange.WebServices.Data.CalendarView;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using AppointmentSchema = Microsoft.Exchange.WebServices.Data.AppointmentSchema;
using PropertyDefinitionBase = Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase;
using PropertySet = Microsoft.Exchange.WebServices.Data.PropertySet;
using System.Xml;
using Microsoft.Exchange.WebServices;
using Action = System.Action;

namespace CalteRo
{
    public class EnhancedExchangeServiceWrapper : ExchangeWebServicesAbstractions.ExchangeServiceWrapper, IExchangeServiceRequestExecutionContext
    {
        /// <summary>
        /// Fans each trace out to every registered listener. This one instance is installed as the
        /// service's TraceListener, so listeners added or removed later take effect without
        /// resetting the service.
        /// </summary>
        private readonly CompositeTraceListener _traceListeners = new CompositeTraceListener();
        private readonly EwsResponseTraceListener _responseTraceListener;
        /// <summary>
        /// Kept apart from the base wrapper's service so UpdateExchangeService can replace it.
        /// Streaming connections are built on whatever instance it holds at that moment.
        /// </summary>
        private ExchangeService _realService;

        /// <summary>
        /// Runs once, before the first instance or static use of this type, so the certificate
        /// validation policies are applied before any EWS call made through it.
        /// </summary>
        static EnhancedExchangeServiceWrapper()
        {
            // Configuring Default ServicePointManager Instance for EWS Calls
            ServicePointManagerHelper.ApplyCertificateValidationPolicies();
        }


        /// <summary>
        /// Initializes a new instance of <see cref="EnhancedExchangeServiceWrapper" />.
        /// </summary>
        /// <param name="service">The <see cref="T:Microsoft.Exchange.WebServices.Data.ExchangeService" />.</param>
        public EnhancedExchangeServiceWrapper(ExchangeService service) : base(service)
        {
            _realService = service;
            // The response listener needs this wrapper so it can raise OnSoapResponseReceived on
            // it.
            _responseTraceListener = new EwsResponseTraceListener(this);
            _traceListeners.AddTraceListener(_responseTraceListener);
            // LoggingEnabled is read through a delegate, so changing the property later affects
            // the next trace without re-registering the listener.
            _traceListeners.AddTraceListener(new Ews.LoggingTraceListener(() => LoggingEnabled));
            service.TraceListener = _traceListeners;
        }

        internal ExchangeService RealService => _realService;

        public event OnSoapResponseReceived OnSoapResponseReceived;

        public bool LoggingEnabled { get; set; }

        public void AddTraceListener(ITraceListener traceListener)
        {
            _traceListeners.AddTraceListener(traceListener);
        }

        public bool RemoveTraceListener(ITraceListener traceListener)
        {
            return _traceListeners.RemoveTraceListener(traceListener);
        }

        public override StreamingSubscriptionConnectionBase CreateStreamingSubscriptionConnection(int lifetime)
        {
            // The connection shares the current real service, so its responses pass through this
            // wrapper's trace listeners and reach the new connection wrapper via
            // OnSoapResponseReceived.
            return new EnhancedStreamingSubscriptionConnectionWrapper(new StreamingSubscriptionConnection(_realService, lifetime), this);
        }

        /// <summary>
        /// Finds appointments in the specified Exchange folder using the specified view.
        /// </summary>
        /// <param name="parentFolderId">The identifier of the folder in which to search for items.</param>
        /// <param name="calendarView">The CalendarView that defines the time-span to return appointments from.</param>
        /// <returns>An object containing the results of the operation.</returns>
        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            // Binds the folder so that recursion only varies the view. A lambda in this class can
            // call the base implementation, which InternalFindAppointments could not do directly.
            Func<CalendarView, FindItemsResultsBase<AppointmentBase>> nativeFindAppointments = x => base.FindAppointments(parentFolderId, x);

            var appointments = new List<AppointmentBase>();

            InternalFindAppointments(nativeFindAppointments, calendarView, appointments);

            // Paging restarts at the last returned Start, so boundary appointments are fetched
            // twice. DistinctBy on UniqueId keeps the first copy of each, and the merged chunks
            // are then sorted by Start.
            return new GenericFindItemsResults<AppointmentBase>(appointments.DistinctBy(a => a.Id.UniqueId).OrderBy(a => a.Start));
        }

        /// <summary>
        /// Resolve an (incomplete) email address or alias to the missing properties of a contact in the Global Address List or courtesy contacts.
        /// </summary>
        /// <param name="nameToResolve">An email address or alias to resolve.</param>
        /// <returns>A collection of up to five resolutions.</returns>
        public override async System.Threading.Tasks.Task<NameResolutionCollectionBase> ResolveName(string nameToResolve)
        {
            // An ErrorMissingEmailAddress failure is retried once against the directory only. Any
            // other error, or a failure of that retry, propagates to the caller.
            try
            {
                return await base.ResolveName(nameToResolve);
            }
            catch (ServiceResponseException e) when ((int)e.ErrorCode == (int)ServiceError.ErrorMissingEmailAddress)
            {
                return await base.ResolveName(nameToResolve, ResolveNameSearchLocation.DirectoryOnly, false);
            }
        }

        protected sealed override void Execute(Action action)
        {
            // Set only after the executor returns, so the finally block can tell a thrown call
            // from a completed one.
            var actionExecuted = false;
            // A fresh listener per call captures only this request. It is removed in finally so
            // listeners never pile up on the shared composite.
            Ews.RequestResponseTraceListener traceListener = new Ews.RequestResponseTraceListener();
            this.AddTraceListener(traceListener);
            try
            {
                GetRequestExectutor().Execute(action);
                    
                actionExecuted = true;

            }
            finally
            {
                this.RemoveTraceListener(traceListener);
                if (!actionExecuted)
                {
                    var request = traceListener.CurrentRequest;
                    if (request != null)
                    {
                        // Only failed calls log the request text, and nothing is logged when no
                        // request was captured.
                        Log.Error(UncategorizedLogEvents.Uncategorized_99, "EWS request failed:" + Environment.NewLine + request);
                    }
                }

            }
        }

        protected sealed override T Execute<T>(Func<T> action)
        {
            string calendarId = null;
            // Without impersonation there is no key to check, so the non-existent calendar check
            // is skipped.
            if (this.ImpersonatedUserId != null && this.ImpersonatedUserId.Id != null)
            {
                calendarId = this.ImpersonatedUserId.Id;
            }

            if (calendarId != null && ExchangeContext.IsCalendarNonExisting(calendarId))
            {
                // Fails fast with the same error a server call would give, without sending a
                // request.
                throw HelperExtensions.WrapAsServiceResponseException(ServiceError.ErrorNonExistentMailbox);
            }

            var traceListener = new Ews.RequestResponseTraceListener();
            var actionExecuted = false;
            string smtpAddress = null;
            try
            {
                this.AddTraceListener(traceListener);
                var reply = GetRequestExectutor().Execute(action);
                actionExecuted = true;
                return reply;
            }
            catch (ServiceResponseException ex) when (ex.ErrorCode == ServiceError.ErrorNonExistentMailbox)
            {
                // The SmtpAddress detail is recorded so later calls impersonating that address
                // fail at the check above without a round trip. The exception is rethrown
                // unchanged either way.
                if (ex.TryGetErrorDetail("SmtpAddress", out smtpAddress) && !string.IsNullOrEmpty(smtpAddress))
                {
                    ExchangeContext.AddCalendarAsNonExisting(smtpAddress);
                }

                // back propagate
                throw;
            }
            finally
            {
                this.RemoveTraceListener(traceListener);
                if (!actionExecuted)
                {
                    var request = traceListener.CurrentRequest;
                    if (request != null)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_100, "EWS request failed:" + Environment.NewLine + request);
                    }
                }

            }
        }
        protected virtual ExchangeServiceRequestExecutor GetRequestExectutor()
        {
            // A new executor is built per call, with this wrapper as both the service and the
            // execution context.
            return new EnhancedExchangeServiceRequestExecutor(this, this);
        }
        private void InternalFindAppointments(Func<CalendarView, FindItemsResultsBase<AppointmentBase>> nativeFindAppointments, CalendarView desiredView, List<AppointmentBase> appointments)
        {
            ThrottlingPolicyViolation tpv = default(ThrottlingPolicyViolation);
            // Start is added to ID-only views because paging reads the last item's Start and
            // FindAppointments sorts by it. A new CalendarView is built so the caller's view is
            // left unmodified.
            if ((desiredView.PropertySet.BasePropertySet == BasePropertySet.IdOnly) && (!desiredView.PropertySet.Contains(AppointmentSchema.Start)))
            {
                var newProps = new List<PropertyDefinitionBase>(desiredView.PropertySet);
                newProps.Add(AppointmentSchema.Start);
                var newView = new CalendarView(desiredView.StartDate, desiredView.EndDate)
                {
                    MaxItemsReturned = desiredView.MaxItemsReturned,
                    Traversal = desiredView.Traversal,
                    PropertySet = new PropertySet(desiredView.PropertySet.BasePropertySet, newProps)
                };
                desiredView = newView;
            }

            // Each view returned by Split(728) is queried in turn and appended in order. Views
            // without a limit are given 1000 before the call.
            var views = desiredView.Split(728);

            foreach (var view in views)
            {
                if (!view.MaxItemsReturned.HasValue)
                {
                    view.MaxItemsReturned = 1000;
                }

                try
                {
                    var result = nativeFindAppointments(view);

                    appointments.AddRange(result);

                    // Paging continues only when the page had items and the server reports more.
                    // The same view is re-queried from the last item's Start. In a recursive call,
                    // desiredView is the chunk view, whose limit is always set, so the accumulated
                    // count is measured against it. Example: with caller limit null, a page of
                    // 1000 with MoreAvailable re-queries the chunk from the 1000th item's Start.
                    if (result.Items.Count > 0 && result.MoreAvailable && (!desiredView.MaxItemsReturned.HasValue || appointments.Count < desiredView.MaxItemsReturned))
                    {
                        view.StartDate = result.Items.Last().Start;

                        this.InternalFindAppointments(nativeFindAppointments, view, appointments);
                    }
                }
                catch (ServiceResponseException serviceResponseException)
                {
                    if (ThrottlingPolicyViolation.TryParseException(serviceResponseException, out tpv))
                    {
                        if (tpv.ViolatedParameter.Name == ThrottlingPolicyParameterName.EWSFindCountLimit)
                        {
                            // Only an EWSFindCountLimit violation is recovered: the same view is
                            // retried with the server's limit, for example 1000 lowered to 500. If
                            // the reported limit already equals the view's, a retry would hit the
                            // same violation, so the exception is rethrown, as are all other
                            // errors.
                            var throttlingPolicyMaxItemsReturned = tpv.ViolatedParameter.Limit;
                            if (throttlingPolicyMaxItemsReturned != view.MaxItemsReturned) //MaxItemsReturned reported by the throttling policy and the current value are different
                            {
                                view.MaxItemsReturned = throttlingPolicyMaxItemsReturned;
                                this.InternalFindAppointments(nativeFindAppointments, view, appointments);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        string IExchangeServiceRequestExecutionContext.GetLastResponse()
        {
            // Holds the latest EwsResponse traced on this service by any request, not necessarily
            // the current one.
            return this._responseTraceListener.LastResponse;
        }

        void IExchangeServiceRequestExecutionContext.UpdateExchangeService(ExchangeService exchangeService)
        {
            // Both the base wrapper and the cached real service are switched, so later calls and
            // new streaming connections use the replacement. The constructor's trace listeners
            // were installed on the original service.
            this.SetExchangeService(exchangeService);
            this._realService = exchangeService;
        }

        public virtual void OnExchangeVersionDetermined(ExchangeVersion version)
        {
            // Template method invoked when service version is determined as described here: https://msdn.microsoft.com/en-us/library/office/dn903795(v=exchg.150).aspx#BKMK_UpdateServiceExceptions
        }

        public virtual string GetContext()
        {
            // Returns an empty string rather than null when no user is impersonated.
            if (this.ImpersonatedUserId == null)
            {
                return string.Empty;
            }

            return this.ImpersonatedUserId.Id;
        }

        private class EwsResponseTraceListener : ITraceListener
        {
            private readonly EnhancedExchangeServiceWrapper _service;

            public EwsResponseTraceListener(EnhancedExchangeServiceWrapper service)
            {
                _service = service;
            }

            public string LastResponse { get; private set; }

            public void Trace(string traceType, string traceMessage)
            {
                // Only EwsResponse traces are handled. The full message is stored, while
                // subscribers receive only the extracted body and are not called when it is empty.
                if (traceType == "EwsResponse")
                {
                    this.LastResponse = traceMessage;
                    // Copying the handler to a local keeps an unsubscribe between the null check
                    // and the call from causing a null invocation.
                    var soapResponseReceivedHandler = _service.OnSoapResponseReceived;
                    if (soapResponseReceivedHandler != null)
                    {
                        var soap = TraceHelper.GetMessageBody(traceMessage);
                        if (!string.IsNullOrEmpty(soap))
                        {
                            soapResponseReceivedHandler(soap);
                        }
                    }
                }
            }
        }
    }
}
