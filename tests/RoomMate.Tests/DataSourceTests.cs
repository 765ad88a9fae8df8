/*
 * Checks how ServiceErrorInterpretation classifies two Exchange failures. Wrong credentials are a
 * request-level failure, and an unknown mailbox is a response-level error that carries its detail.
 */
using System;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.Domain;
using Xunit;

namespace RoomMate.Tests
{
    /// <summary>How the errors of the Exchange service are read.</summary>
    public class DataSourceTests
    {
        /// <summary>
        /// Fixes the EWS URL and user so that only the password is left for a test to choose, and
        /// reaches CreateServiceImpl through Create.
        /// </summary>
        private class TestExchangeConfiguration : ExchangeConfiguration
        {
            public TestExchangeConfiguration(string password) : base(TestSite.NewTenant())
            {
                EwsUrl = "https://exchange.contoso.example/EWS/Exchange.asmx";
                EwsUserName = "roommate@contoso.example";
                EwsPassword = password;
            }

            public ExchangeBaseService Create() => CreateServiceImpl(ServiceScope.Unscoped);
        }

        [Fact]
        public async Task WrongPasswordIsReadAsFailedAuthentication()
        {
            var service = new TestExchangeConfiguration("wrong").Create();
            // A bad password fails the whole request, so the exception is ServiceRequestException
            // rather than the ServiceResponseException raised for an error inside a response.
            var error = await Assert.ThrowsAsync<ServiceRequestException>(() => service.ResolveName("Atlas"));

            // The data source is looked up by its display name; the friendly message checked below
            // must name Microsoft Exchange.
            var interpretation = new ServiceErrorInterpretation(error, DataSourceFunctions.ParseFromDisplayName("Exchange"));

            Assert.Equal(ServiceErrorType.AuthenticationFailed, interpretation.ErrorType);
            Assert.True(interpretation.RequestFailed);
            Assert.Contains("Microsoft Exchange", interpretation.FriendlyErrorMessage);
        }

        [Fact]
        public void UnknownMailboxIsReadFromTheServiceResponse()
        {
            var service = new ExchangeServiceWrapper(TestSite.Ews());
            var room = new ExchangeRoom { Address = "nobody@contoso.example" };
            var error = Assert.Throws<ServiceResponseException>(() => service.FindAppointments(room.ExchangeFolderId, new CalendarView(DateTime.UtcNow, DateTime.UtcNow.AddHours(1))));
            Assert.Equal(ServiceError.ErrorNonExistentMailbox, error.ErrorCode);
            // The response error also carries the unknown address under the SmtpAddress detail
            // key.
            Assert.True(error.TryGetErrorDetail("SmtpAddress", out var address) && address == "nobody@contoso.example");

            var interpretation = new ServiceErrorInterpretation(error, new ExchangeDataSource());

            // Maps to the known NonExistentMailbox message and counts as a failed action with
            // ResponseFailed set, in contrast to RequestFailed in the test above.
            Assert.Equal(WellKnownEwsErrorMessage.NonExistentMailbox, interpretation.ServiceResponseError);
            Assert.Equal(ServiceErrorType.FailedAction, interpretation.ErrorType);
            Assert.True(interpretation.ResponseFailed);
        }
    }
}
