/*
 * Tests that run action results against TestContext and read the resulting TestResponse: the JSON
 * date format of the WebApi context, and the 401 result that suppresses the forms-authentication
 * redirect.
 */
using System;
using System.Web.Mvc;
using SyreTor.ActionResults;
using Xunit;

namespace RoomMate.Tests
{
    public class MvcExtensionsTests
    {
        /// <summary>
        /// The cast assumes that TestContext's Response is a TestResponse.
        /// </summary>
        private static TestResponse Execute(ActionResult result)
        {
            var context = new TestContext();
            result.ExecuteResult(new ControllerContext { HttpContext = context });
            return (TestResponse)context.Response;
        }

        [Fact]
        public void WebApiJsonWritesIsoDates()
        {
            // A DateTime with no time zone is written in ISO form with no offset.
            var response = Execute(new JsonNetResult(JsonNetResult.JsonContext.WebApi) { Data = new { At = new DateTime(2020, 1, 2, 3, 4, 5) } });
            Assert.Equal("application/json", response.ContentType);
            Assert.Equal("{\"At\":\"2020-01-02T03:04:05\"}", response.Body.ToString());
        }

        [Fact]
        public void UnauthorizedWritesStatusAndBodyAndSuppressesRedirect()
        {
            var response = Execute(HttpStatusCodeActionResult.UnauthorizedSuppressFormsAuthenticationRedirect);
            Assert.Equal(401, response.StatusCode);
            Assert.Equal("Authentication required", response.Body.ToString());
            Assert.True(response.SuppressFormsAuthenticationRedirect);
        }
    }
}
