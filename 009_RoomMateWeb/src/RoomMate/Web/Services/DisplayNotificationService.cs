/*
 * Reports the idle state of the tenant's non-mobile display screens and sends notification mail
 * through the injected email service.
 */
using SyreTor.Models;
using RoomMate.Web.Tenancy;
using SyreTor.Services;
using System;
using System.Linq;
using Tallerel;

namespace RoomMate.Web.Services
{
    public class DisplayNotificationService : IDisplayNotificationService
    {
        private readonly Tenant _tenant;
        private readonly IEmailService _emailService;

        public DisplayNotificationService(Tenant tenant, IEmailService emailService)
        {
            _tenant = tenant;
            _emailService = emailService;
        }

        public DisplayStatusResult GetDisplayStatus()
        {
            DisplayStatusResult result = new DisplayStatusResult();

            // Mobile screens are left out of the status result entirely.
            var screens = _tenant.GetScreens().Where(screen => !(screen is MobileDisplayScreen));
            foreach (DisplayScreen screen in screens)
            {
                // Night time is judged in the screen's own time zone, converted from the current
                // UTC clock.
                var time = TimeZoneInfo.ConvertTimeFromUtc(SystemTime.UtcNow(), screen.TimeZone);
                var nighttime = screen.GetScreenInfo().NightTime;

                bool isIdle = false;
                // During night time a screen counts as Ok even if its liveness reports idle; with
                // no night-time setting, liveness alone decides.
                if (nighttime == null || nighttime.IsNightTime(time) == false)
                {
                    isIdle = screen.Liveness.IsIdle;
                }

                // Whether an idle mail was already sent is passed along with the status.
                result.AddStatus(screen, isIdle ? DisplayStatus.IsIdle : DisplayStatus.Ok, screen.HasSentIdleMail);
            }
            return result;
        }

        public bool SendNotificationMail(string recipient, string subject, string body, EmailPriority priority)
        {
            return _emailService.SendEmail(recipient, subject, body, priority, EmailLogInfo.None);
        }
    }
}
