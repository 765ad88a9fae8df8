/*
 * Gives every call its endpoint and form body. The endpoint is derived from the class name, and
 * the generic layers state how the raw response becomes the caller's result.
 */
using System;
using Tallerel.Net;

namespace RoomMate.Web.Booking
{
    public abstract class ServiceRequest
    {
        private const string ApiPath = "api.mvc/v1/";

        public string RelativeUrl
        {
            get
            {
                var typeName = GetType().Name;
                // Strips the Request suffix, so GetRoomsRequest maps to api.mvc/v1/GetRooms and
                // renaming a request class changes its endpoint.
                return ApiPath + typeName.Substring(0, typeName.Length - "Request".Length);
            }
        }

        public FormHttpPostData PostData { get; }

        protected ServiceRequest()
        {
            if (!GetType().Name.EndsWith("Request"))
                throw new InvalidOperationException("ServiceRequest class names must end with Request");

            PostData = new FormHttpPostData();
        }
    }

    public abstract class ServiceRequest<TResult, TServiceResult> : ServiceRequest
    {
        public abstract TResult TranslateServiceResponse(TServiceResult serviceResponse);
    }

    public abstract class ServiceRequest<TResult> : ServiceRequest<TResult, TResult>
    {
        /// <summary>
        /// Identity translation for requests whose response already has the result type.
        /// </summary>
        public override TResult TranslateServiceResponse(TResult serviceResponse)
        {
            return serviceResponse;
        }
    }
}
