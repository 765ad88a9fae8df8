/*
 * Display status values, where Ok and IsIdle alias OK and PollIdle with the same numbers. Also a
 * service that reports display status and sends notification mail with a priority.
 */
namespace SyreTor.Services
{
    public enum DisplayStatus
    {
        OK,
        PollIdle,
        Ok = OK,
        IsIdle = PollIdle
    }

    public interface IDisplayNotificationService
    {
        DisplayStatusResult GetDisplayStatus();

        bool SendNotificationMail(string recipient, string subject, string body, EmailPriority priority);
    }
}
