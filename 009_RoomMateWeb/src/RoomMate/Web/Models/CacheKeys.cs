/*
 * Builds the string keys for shared cached data, scoping each entry by tenant, domain, room,
 * mailbox or screen so that different tenants and screens get distinct keys.
 */
namespace RoomMate.Web.Models
{
    public static class SharedCacheKeys
    {
        private const string AppointmentsKey = "Appointments";
        private const string RoomDescriptionsKey = "RoomDescriptions";
        private const string GoogleCalendarResourceServiceKey = "GoogleCalendarResourceService";
        private const string RoomStatusKey = "RoomStatus";

        /// <summary>
        /// Example: tenant "t1", mailbox "r1" and screen 3 give
        /// "Appointments:Tenant=t1:MailboxAddress=r1:ScreenId=3".
        /// </summary>
        public static string GetAppointmentsCacheKey(string tenantName, string mailboxAddress, int screenId)
        {
            return string.Format("{0}:Tenant={1}:MailboxAddress={2}:ScreenId={3}", AppointmentsKey, tenantName, mailboxAddress, screenId);
        }

        /// <summary>
        /// Unlike the other keys, this one starts with the tenant rather than a category prefix,
        /// e.g. "Tenant=t1:BookingConfiguration".
        /// </summary>
        public static string GetBookingConfigurationKey(string tenantName)
        {
            return "Tenant=" + tenantName + ":BookingConfiguration";
        }

        public static string GetRoomDescriptionKey(string tenantName, int roomId)
        {
            return string.Format("{0}:Tenant={1}:RoomId={2}", RoomDescriptionsKey, tenantName, roomId);
        }
        
        public static string GetGoogleCalendarResourceService(string domain)
        {
            return GoogleCalendarResourceServiceKey + ":Domain=" + domain;
        }
        
        public static string GetRoomStatus(string tenantName)
        {
            return RoomStatusKey + ":Tenant=" + tenantName;
        }
        
        /// <summary>
        /// Extends the room status key with a ":ProcessingStatus" suffix, so the two entries stay
        /// separate for each tenant.
        /// </summary>
        public static string GetRoomStatusProcessingStatus(string tenantName)
        { 
            return RoomStatusKey + ":Tenant=" + tenantName + ":ProcessingStatus";
        }
    }
}
