/*
 * Wraps a streaming subscription connection so that Open runs through an
 * EnhancedExchangeServiceRequestExecutor, and so that errors and first success are judged from the
 * raw SOAP responses seen by the shared service wrapper. Each response resets the stored
 * connection error and, while the connection is open, records a SOAP fault's ResponseCode.
 * OnSubscriptionSuccessful is raised once, when a GetStreamingEventsResponseMessage succeeds and
 * the connection is not closed. Subscription errors and disconnects clear that one-shot flag and
 * are re-raised through this wrapper's own events. Dispose must run to detach these handlers from
 * the service and the connection.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using SyreTor.Reflection;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;

namespace CalteRo
{
    public class EnhancedStreamingSubscriptionConnectionWrapper : ExchangeWebServicesAbstractions.StreamingSubscriptionConnectionWrapper, IExchangeServiceRequestExecutionContext, IStreamingSubscriptionConnectionSucceededEventProvider
    {
        private readonly EnhancedExchangeServiceWrapper _service;
        /// <summary>
        /// Makes OnSubscriptionSuccessful fire once per successful run. It is cleared on a
        /// subscription error or disconnect, so the next successful response fires the event again.
        /// </summary>
        private bool hasPublishedOnSubscriptionSuccessfulEvent;
        /// <summary>
        /// Reset to NoError at the start of every response, so it only ever holds a fault code from
        /// the latest response.
        /// </summary>
        private ServiceError connectionError;

        public EnhancedStreamingSubscriptionConnectionWrapper(StreamingSubscriptionConnection connection, EnhancedExchangeServiceWrapper service) : base(connection, service)
        {
            _service = service;
            // The service wrapper outlives this connection and keeps a reference to this handler,
            // which is why Dispose detaches it.
            _service.OnSoapResponseReceived += HandleSoapResponseReceived;

            connection.OnSubscriptionError += HandleSubscriptionError;
            connection.OnDisconnect += HandleDisconnect;
        }

        public override void Open()
        {
            // This wrapper is passed as the execution context, so the executor's callbacks arrive
            // here and are forwarded to the service wrapper.
            var executor = new EnhancedExchangeServiceRequestExecutor(_service, this);

            executor.Execute(() => base.Open());
        }

        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnDisconnect;
        public override event StreamingSubscriptionConnection.SubscriptionErrorDelegate OnSubscriptionError;
        public event EventHandler OnSubscriptionSuccessful;

        public override void Dispose()
        {
            base.Dispose();

            _service.OnSoapResponseReceived -= HandleSoapResponseReceived;

            _connection.OnSubscriptionError -= HandleSubscriptionError;
            _connection.OnDisconnect -= HandleDisconnect;
        }

        private void HandleSoapResponseReceived(string response)
        {
            connectionError = ServiceError.NoError;

            // Exit if we have already published the OnSubscriptionSuccessful event as we don't need to check the soap response
            if (hasPublishedOnSubscriptionSuccessfulEvent)
            {
                return;
            }

            // Determine if the GetStreamingEventsResponse has a Success response code
            XDocument doc;
            try
            {
                // An unparsable response is logged with its full text and otherwise ignored,
                // leaving connectionError at NoError.
                doc = XDocument.Load(new System.IO.StringReader(response));
            }
            catch (Exception ex)
            {
                Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_101, "An error occurred while parsing soap response xml: " + response, ex);
                return;
            }


            var body = doc.Descendants(XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/") + "Body").First();

            // Fault codes are captured only while the connection is open. A ResponseCode that does
            // not name a ServiceError member is dropped.
            if (IsOpen)
            {
                var fault = doc.Descendants(XNamespace.Get("http://schemas.xmlsoap.org/soap/envelope/") + "Fault").FirstOrDefault();
                if (fault != null)
                {
                    var responseCode = fault.Descendants(XName.Get("ResponseCode", "http://schemas.microsoft.com/exchange/services/2006/errors")).FirstOrDefault();
                    if (responseCode != null && Enum.TryParse(responseCode.Value, out ServiceError errorCode))
                    {
                        connectionError = errorCode;
                    }
                }
            }

            var response2 = body.Descendants(XName.Get("GetStreamingEventsResponseMessage", "http://schemas.microsoft.com/exchange/services/2006/messages")).FirstOrDefault();
            // Success means the message element's first attribute equals Success. A
            // ConnectionStatus of Closed then suppresses the event and leaves the flag unset, so a
            // later response can still publish it.
            if (response2 != null && response2.FirstAttribute.Value == "Success")
            {
                // Although the response was successful we have not considered some scenarios

                // Scenario 1: If Streaming notification do not come and connection is kept open by ConnectionStatus 
                var connectionStatusElement = response2.Descendants(XName.Get("ConnectionStatus", "http://schemas.microsoft.com/exchange/services/2006/messages")).FirstOrDefault();
                if (connectionStatusElement != null && connectionStatusElement.Value == "Closed")
                {
                    return;
                }
                hasPublishedOnSubscriptionSuccessfulEvent = true;
                // The sender is the underlying connection, not this wrapper.
                OnSubscriptionSuccessful?.Invoke(_connection, EventArgs.Empty);
            }
        }

        private void HandleSubscriptionError(Object sender, SubscriptionErrorEventArgs args)
        {
            hasPublishedOnSubscriptionSuccessfulEvent = false;
            OnSubscriptionError?.Invoke(sender, args);
        }

        private void HandleDisconnect(Object sender, SubscriptionErrorEventArgs args)
        {
            hasPublishedOnSubscriptionSuccessfulEvent = false;

            if (OnDisconnect != null)
            {
                var actualArgs = args;

                // Other exceptions, or a disconnect with no recorded fault code, pass through
                // unchanged. The substitute args keep the original subscription.
                if (args.Exception is ServiceXmlDeserializationException && this.connectionError != ServiceError.NoError)
                {
                    // If this provider has been able to obtain a more specific subscription error from the raw soap response, we 
                    // present it instead of the less specific ServiceXmlDeserializationException
                    var error = HelperExtensions.WrapAsServiceResponseException(connectionError);
                    actualArgs = TypeFactory.CreateInstance<SubscriptionErrorEventArgs>(args.Subscription, error);
                }

                OnDisconnect(sender, actualArgs);


            }
        }

        void IExchangeServiceRequestExecutionContext.UpdateExchangeService(ExchangeService service)
        {
            ((IExchangeServiceRequestExecutionContext)_service).UpdateExchangeService(service);
            // The update still reaches the service wrapper. The error log only signals that
            // version handling happened during Open.
            Tallerel.Log.Error(Tallerel.UncategorizedLogEvents.Uncategorized_102, "UpdateExchangeService was invoked by ExchangeServiceRequestExecutor due to a ServiceVersionException. Rearrange the code such that the version of the ExchangeService has been determined before trying to Open the StreamingNotificationConnection");
        }

        void IExchangeServiceRequestExecutionContext.OnExchangeVersionDetermined(ExchangeVersion version)
        {
            // Context callbacks all delegate to the service wrapper, so the version hook, context
            // and last response are those of the shared service.
            _service.OnExchangeVersionDetermined(version);
        }
        string IExchangeServiceRequestExecutionContext.GetContext()
        {
            return _service.GetContext();
        }

        string IExchangeServiceRequestExecutionContext.GetLastResponse()
        {
            return ((IExchangeServiceRequestExecutionContext)_service).GetLastResponse();
        }

    }
}
