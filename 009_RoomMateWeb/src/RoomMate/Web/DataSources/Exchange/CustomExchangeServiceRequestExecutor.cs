/*
 * Extends the request executor for unsupported time zone errors. It registers, for the service's
 * url, a web request creator whose requests remove duplicate time zones from responses, and then
 * asks for a retry.
 */
using System;
using System.Net;
using CalteRo;
using RoomMate.Web.Helpers;

namespace RoomMate.Web.DataSources.Exchange
{
    public class CustomExchangeServiceRequestExecutor : EnhancedExchangeServiceRequestExecutor
    {
        private readonly EnhancedExchangeServiceWrapper _service;

        public CustomExchangeServiceRequestExecutor(EnhancedExchangeServiceWrapper service, IExchangeServiceRequestExecutionContext context)
            : base(service, context)
        {
            _service = service;
        }

        // Exchange 2007 sends corrupt time zone definitions for some zones: once per endpoint, let its responses pass the repairing request and retry
        protected override void OnUnsupportedTimeZone(out bool shouldRetry)
        {
            // RegisterPrefix returns false when the prefix is already registered, so a second
            // failure for the same url does not retry again. When the constant is off, nothing is
            // registered and no retry happens.
            shouldRetry = SyreTor.Constants.RemoveDuplicateTimeZonesFromEwsResponse
                && WebRequest.RegisterPrefix(_service.Url.AbsoluteUri, new DuplicateTimeZoneRemovingRequestCreator());
        }

        private class DuplicateTimeZoneRemovingRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) => new DuplicateTimeZoneRemovingInterceptableHttpWebRequest(uri);
        }
    }
}
