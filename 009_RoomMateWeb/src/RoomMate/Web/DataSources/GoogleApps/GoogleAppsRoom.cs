/*
 * Describes a room whose bookings live in a Google calendar. It identifies the room in the data
 * source by the calendar id rather than by the address. It hands out a mailbox carrying both, and
 * it resolves the calendar's time zone from a stored id.
 */
using System;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using SyreTor.Models;
using SyreTor.ViewData;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.GoogleApps
{
    public class GoogleAppsRoom : RoomAtDisplay
    {
        // The calendar resource's id in the Google Apps domain
        public string GoogleCalendarId { get; set; }

        public string CalendarTimeZoneId { get; set; }

        /// <summary>
        /// Resolved again on every read; a null or empty id gives null.
        /// </summary>
        public TimeZoneInfo CalendarTimeZone => string.IsNullOrEmpty(CalendarTimeZoneId) ? null : TimeZoneInfoHelper.FindSystemTimeZoneById(CalendarTimeZoneId);

        public override int ResourceId => Id;

        public override string DataSourceId => GoogleCalendarId;

        /// <summary>
        /// Each read creates a new mailbox carrying the address and the calendar id.
        /// </summary>
        protected override Mailbox MailBox => new GoogleAppsMailbox(Address, GoogleCalendarId);

        /// <summary>
        /// Unlike the Exchange room, this copies no Description.
        /// </summary>
        public override void UpdateRoomDescription(RoomDescription description)
        {
            description.DisplayName = DisplayName;
            description.NameInDataSource = NameInDataSource;
            description.CustomName = CustomName;
            description.Address = Address;
            description.ImagePath = ImagePath;
            description.Capacity = Capacity;
        }

        public override ResourceDisplayModel GetDisplayModel(Tenant tenant)
        {
            return new ResourceDisplayModel(GetDescription(tenant));
        }

        public override void Cancel(AppointmentBase appointment)
        {
            appointment.Delete(DeleteMode.MoveToDeletedItems, SendCancellationsMode.SendToAllAndSaveCopy);
        }

        protected override int GetResourceId(AppointmentBase appointment)
        {
            return ResourceId;
        }
    }

    public class GoogleAppsMailbox : Mailbox
    {
        /// <summary>
        /// Keeps the calendar id alongside the address that Mailbox holds.
        /// </summary>
        public GoogleAppsMailbox(string address, string googleCalendarId) : base(address)
        {
            GoogleCalendarId = googleCalendarId;
        }

        public string GoogleCalendarId { get; private set; }
    }
}
