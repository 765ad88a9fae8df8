/*
 * Names the application-level log events, each as an instance carrying the fixed "APP" prefix and
 * its own numeric code string, which is passed to the LogEventType base.
 */
namespace Tallerel.Logging.LogEvents
{
    public class ApplicationLogEvents : LogEventType
    {
        public override string Prefix => "APP";
        
        /// <summary>
        /// Because the constructor is protected, outside code gets instances only through the
        /// static properties below or through subclasses, which keeps the set of codes fixed.
        /// </summary>
        protected ApplicationLogEvents(string code) : base(code) { }

        /// <summary>
        /// Each property is expression-bodied, so every read builds a fresh instance instead of
        /// returning a shared one.
        /// </summary>
        public static ApplicationLogEvents UpdateEndTime => new ApplicationLogEvents("0");

        public static ApplicationLogEvents TimeZoneNotFound => new ApplicationLogEvents("1");

        public static ApplicationLogEvents LegacyXmlStorageFileNotFound => new ApplicationLogEvents("2");

        public static ApplicationLogEvents UnhandledError => new ApplicationLogEvents("3");

        public static ApplicationLogEvents HostingEnvironment => new ApplicationLogEvents("4");

        public static ApplicationLogEvents AppointmentCacheError => new ApplicationLogEvents("5");

        public static ApplicationLogEvents AppointmentCacheDuration => new ApplicationLogEvents("6");

        public static ApplicationLogEvents ClientSideError => new ApplicationLogEvents("7");

        public static ApplicationLogEvents ServiceError => new ApplicationLogEvents("8");

        public static ApplicationLogEvents BrokenCircuitBreaker => new ApplicationLogEvents("9");

        public static ApplicationLogEvents GetDisplayDataXml => new ApplicationLogEvents("10");

        public static ApplicationLogEvents StoreAllAppointmentsInCacheError => new ApplicationLogEvents("11");

        public static ApplicationLogEvents ServiceResponseExceptionError => new ApplicationLogEvents("12");

        public static ApplicationLogEvents CreatedNewCertificate => new ApplicationLogEvents("13");

        /// <summary>
        /// Codes run from "0" to "14" without gaps, so a new event given "15" stays distinct from
        /// every existing one.
        /// </summary>
        public static ApplicationLogEvents UpdateRoomDescriptionForTenantError => new ApplicationLogEvents("14");
    }
}
