/*
 * Sends ServiceRequest objects as HTTP form POSTs to the configured booking service. It signs in
 * with the service account first whenever the authenticator is not marked authenticated. The
 * authenticator's cookies go with every request, the login included, and its IsAuthenticated flag
 * decides whether login runs again. Result holds the outcome of the last request performed,
 * whether that was a login or a call.
 */
using Tallerel.Net;
using System;
using System.Net;
using RoomMate.Web.DataSources.Booking;

namespace RoomMate.Web.Booking
{
    public class ServiceHttpSession : IServiceHttpSession
    {
        #region -- Constants --

        /// <summary>
        /// 45 seconds, applied to the login and to every call.
        /// </summary>
        private const int DefaultTimeoutMillisecond = 45000;

        #endregion


        #region -- Private members --

        private readonly IAuthenticator _authenticator;
        private readonly BookingConfiguration _configuration;

        #endregion


        #region -- Static Construction --

        static ServiceHttpSession()
        {
            // Turns off Expect: 100-continue for the whole process, so POST bodies are sent with
            // the headers rather than after an interim reply.
            ServicePointManager.Expect100Continue = false;
        }

        #endregion


        #region -- Construction --

        public ServiceHttpSession(IAuthenticator authenticator,
            BookingConfiguration configuration)
        {
            _authenticator = authenticator;
            _configuration = configuration;
        }

        #endregion


        #region -- Properties --

        public string ServiceUrl
        {
            get { return _configuration.ServiceUrl; }
        }

        public string ServiceLogin
        {
            get { return _configuration.ServiceAccountLogin; }
        }

        private string ServicePassword
        {
            get { return _configuration.ServiceAccountPassword; }
        }

        public WebRequestResult Result { get; private set; }

        private static ICredentials Credentials
        {
            get { return CredentialCache.DefaultNetworkCredentials; }
        }

        #endregion


        #region -- Public methods --

        public void PerformWebRequest(ServiceRequest serviceRequest)
        {
            var request = CommandRequest.CreatePost(_authenticator.Cookies, GetUrl(serviceRequest.RelativeUrl),
                serviceRequest.PostData, Credentials);

            request.HttpClient.TimeoutMilliseconds = DefaultTimeoutMillisecond;
            
            // If login fails, the request is never sent and the method returns quietly. Result
            // then holds the login attempt's outcome.
            if (!Login())
                return;

            try
            {
                request.Perform();
            }
            finally
            {
                // Set in finally, so Result is updated even when Perform throws.
                Result = request.Result;
            }
        }

        public TWebServiceResult PerformWebRequest<TResult, TWebServiceResult>(
            ServiceRequest<TResult, TWebServiceResult> serviceRequest)
        {
            var request = QueryRequest<TWebServiceResult>.CreatPost<TWebServiceResult>(_authenticator.Cookies,
                GetUrl(serviceRequest.RelativeUrl), serviceRequest.PostData, Credentials);

            request.HttpClient.TimeoutMilliseconds = DefaultTimeoutMillisecond;
            
            // A failed login yields default(TWebServiceResult), which is null for reference types,
            // instead of an exception.
            if (!Login()) return default(TWebServiceResult);

            try
            {
                return request.Perform();
            }
            finally
            {
                Result = request.Result;
            }
        }

        #endregion

        #region -- Private methods --

        private bool Login()
        {
            // While the flag stays set, no further login is sent.
            if (_authenticator.IsAuthenticated)
                return _authenticator.IsAuthenticated;

            try
            {
                var request = new AuthenticateRequest(ServiceLogin, ServicePassword);
                var command = CommandRequest.CreatePost(_authenticator.Cookies, GetUrl(request.RelativeUrl),
                    request.PostData, Credentials);

                command.HttpClient.TimeoutMilliseconds = DefaultTimeoutMillisecond;
                try
                {
                    command.Perform();
                }
                finally
                {
                    Result = command.Result;
                }

                _authenticator.IsAuthenticated = true;
            }
            catch (Exception)
            {
                // Any failure clears the flag, so the next call tries to log in again.
                _authenticator.IsAuthenticated = false;
            }

            return _authenticator.IsAuthenticated;
        }

        private string GetUrl(string relativeUri)
        {
            var serviceUrl = ServiceUrl;
            // Adding a missing trailing slash keeps the base's last segment. A base ending in
            // /booking combined with api.mvc/v1/GetRooms gives /booking/api.mvc/v1/GetRooms.
            // Without the slash, the relative path would replace booking.
            return new Uri(new Uri(serviceUrl + (serviceUrl.EndsWith("/") ? "" : "/")), relativeUri).ToString();
        }

        #endregion
    }
}
