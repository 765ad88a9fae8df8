/*
 * Subscribes an Exchange service to streaming notifications on the calendar of the mailbox with
 * the given SMTP address, for created, modified, deleted, moved and copied items only.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public static class StreamingCalendarNotifications
    {
        public static StreamingSubscriptionBase SubscribeToStreamingCalendarNotifications(this ExchangeBaseService service, string smtpAddress)
        {
            return service.SubscribeToStreamingNotifications(new FolderId(WellKnownFolderName.Calendar, new Mailbox(smtpAddress)),
                EventType.Created, EventType.Modified, EventType.Deleted, EventType.Moved, EventType.Copied);
        }
    }
}
