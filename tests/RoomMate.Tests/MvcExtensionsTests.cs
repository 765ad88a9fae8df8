using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using SyreTor.ActionResults;
using Xunit;

namespace RoomMate.Tests
{
    public class MvcExtensionsTests
    {
        private class FakeResponse : HttpResponseBase
        {
            public readonly StringWriter Body = new StringWriter();
            public override TextWriter Output { get => Body; set { } }
            public override string ContentType { get; set; }
            public override int StatusCode { get; set; }
            public override bool TrySkipIisCustomErrors { get; set; }
            public override bool SuppressFormsAuthenticationRedirect { get; set; }
            public override void Write(string s) => Body.Write(s);
        }

        private class FakeContext : HttpContextBase
        {
            public readonly FakeResponse FakeResponse = new FakeResponse();
            public override HttpResponseBase Response => FakeResponse;
        }

        private static FakeResponse Execute(ActionResult result)
        {
            var context = new FakeContext();
            result.ExecuteResult(new ControllerContext { HttpContext = context });
            return context.FakeResponse;
        }

        [Fact]
        public void WebApiJsonWritesIsoDates()
        {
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
