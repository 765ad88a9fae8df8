/*
 * Emulated service whose operations run over an IServiceHttpSession. It exposes the session's URL
 * and login and runs service requests through it, turning every failure into a
 * ServiceRequestException. Success is judged from the session's Result after each call rather than
 * from a return value, so each check reflects whatever that session last stored.
 */
using System;
using System.Net.Http;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Logging;
using RoomMate.Web.Booking;

namespace RoomMate.Web.DataSources.Common
{
    public abstract class HttpExchangeService : EmulatedExchangeService
    {
        private readonly IServiceHttpSession _session;

        /// <summary>
        /// Read from the session on every access. Setting it throws InvalidOperationException.
        /// </summary>
        public override Uri Url
        {
            get { return new Uri(_session.ServiceUrl); }
            set { throw new InvalidOperationException(); }
        }


        public string ServiceAccountName
        {
            get { return _session.ServiceLogin; }
        }

        protected HttpExchangeService(IServiceHttpSession session)
        {
            _session = session;
        }

        /// <summary>
        /// A failure is detected either as an exception from the session or as a finished call
        /// whose Result is not OK. Both cases use the response Content as the message when there is
        /// any, and fall back to the exception's message otherwise.
        /// </summary>
        protected void PerformRequest(ServiceRequest serviceRequest)
        {
            try
            {
                _session.PerformWebRequest(serviceRequest);
            }
            catch (Exception ex)
            {
                throw new ServiceRequestException(!string.IsNullOrEmpty(_session.Result.Content) ? _session.Result.Content : ex.Message, ex);
            }
            if (!_session.Result.IsOk)
            {

                throw new ServiceRequestException(!string.IsNullOrEmpty(_session.Result.Content) ? _session.Result.Content : _session.Result.Exception.Message, _session.Result.Exception);
            }
        }


        /// <summary>
        /// Runs the same checks as the untyped overload, then lets the request translate its raw
        /// result. A translation error is wrapped as well, so callers only see
        /// ServiceRequestException from this method.
        /// </summary>
        protected TResult PerformRequest<TResult, TWebServiceResult>(ServiceRequest<TResult, TWebServiceResult> serviceRequest)
        {
            TWebServiceResult webServiceResult;
            try
            {

                webServiceResult = _session.PerformWebRequest(serviceRequest);
            }
            catch (Exception ex)
            {

                throw new ServiceRequestException(!string.IsNullOrEmpty(_session.Result.Content) ? _session.Result.Content : ex.Message, ex);
            }
            if (!_session.Result.IsOk)
            {

                throw new ServiceRequestException(!string.IsNullOrEmpty(_session.Result.Content) ? _session.Result.Content : _session.Result.Exception.Message, _session.Result.Exception);
            }
            try
            {
                return serviceRequest.TranslateServiceResponse(webServiceResult);
            }
            catch (Exception ex)
            {
                throw new ServiceRequestException(ex.Message, ex);
            }
        }
    }


    public class HttpResponseMessageException : Exception
    {
        private readonly HttpResponseMessage _response;
        public System.Net.HttpStatusCode StatusCode => _response.StatusCode;

        /// <summary>
        /// The exception message is the response's ToString, and StatusCode reads the stored
        /// response on each access.
        /// </summary>
        public HttpResponseMessageException(HttpResponseMessage response)
            : base(response.ToString())
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            _response = response;
        }

        public Uri ResponseUri { get; set; }
    }
}
