using Tallerel.Logging.LogEvents;
using Xunit;

namespace RoomMate.Tests
{
    public class LogEventTypeTests
    {
        [Fact]
        public void EventsWithTheSameCodeAreEqual()
        {
            Assert.Equal(ApplicationLogEvents.UnhandledError, ApplicationLogEvents.UnhandledError);
            Assert.Equal("APP-3", ApplicationLogEvents.UnhandledError.ToString());
            Assert.NotEqual(ApplicationLogEvents.UnhandledError, ApplicationLogEvents.ServiceError);
        }
    }
}
