/*
 * Fills ErrorType, ExceptionMessage and FriendlyErrorMessage of ServiceErrorInterpretation for a
 * ServiceRequestException.
 */
using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.Domain
{
    public partial class ServiceErrorInterpretation
    {
        // The request did not get an EWS answer: the HTTP failure underneath tells why
        private void InterpretServiceRequestException(ServiceRequestException exception, IDataSource dataSource)
        {
            // An inner WebException is interpreted on its own, with the outer message passed
            // along. Anything else is reported as Unknown, naming the data source's product.
            if (exception.InnerException is WebException webException)
            {
                InterpretWebException(webException, exception.Message, dataSource);
                return;
            }

            ErrorType = ServiceErrorType.Unknown;
            ExceptionMessage = exception.Message;
            FriendlyErrorMessage = "An error occurred while attempting to contact " + dataSource.ProductName + " Web Services: " + exception.Message;
        }
    }
}
