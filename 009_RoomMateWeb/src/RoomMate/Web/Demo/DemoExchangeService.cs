/*
 * Emulates an Exchange server for demo tenants: rooms and their appointments are held in a
 * DemoData set built from the tenant's data source, and the EWS-style overrides for finding,
 * resolving, binding and creating answer from that set. Appointments made by CreateAppointment are
 * added to a room's collection through Save and removed through Delete. FindAppointments,
 * ResolveName and GetRooms first make the tenant's stored EWS version read Exchange2013.
 * CreateDemoData seeds a tenant by importing the demo rooms, filling in room details and screen
 * settings, and then adding one reception screen and two floor screens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.Booking;
using Tallerel.Booking.Api;
using RoomMate.Web.Booking;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.DataSources.Demo;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;
using SyreTor.Models;
using RoomMate.Web.Tenancy;
using ExchangeWebServicesAbstractions;

namespace RoomMate.Web.Demo
{
    public class DemoExchangeService : EmulatedExchangeService, ITallerelRoomLocationProvider
    {
        /// <summary>
        /// Tenant whose configuration and data source this service reads; CreateDemoData works on
        /// its own tenant argument instead.
        /// </summary>
        private readonly Tenant _tenant;
        /// <summary>
        /// Demo rooms and their appointments, looked up by mailbox address or by appointment id;
        /// every room lookup below goes through it.
        /// </summary>
        private DemoData RoomData { get; set; }

        /// <summary>
        /// Fixed URI, built anew on each read; assigning it always throws.
        /// </summary>
        public override Uri Url
        {
            get
            {
                return new Uri("http://demourl");
            }

            set
            {
                throw new InvalidOperationException("The Url of DemoExchangeService cannot be set");
            }
        }

        public DemoExchangeService(Tenant tenant)
        {
            this._tenant = tenant;
            // Builds the demo rooms once per service, passing this service and the tenant's data
            // source.
            this.RoomData = DemoData.CreateDefaultDemoData(this, this._tenant.GetDataSource());
        }

        /// <summary>
        /// Fills only the fields the tenant's data source backs natively. For example, if it backs
        /// Capacity but not Description, Description stays unset in the result.
        /// </summary>
        public override Task<RoomDescription> GetNativeRoomDescription(RoomAtDisplay room)
        {
            RoomDescription roomDescription = new RoomDescription(room.Id);

            if (_tenant.GetDataSource().HasNativeBacking(r => r.Description))
            {
                roomDescription.Description = DemoRooms.GetDemoRoomDescription(room);
            }

            if (_tenant.GetDataSource().HasNativeBacking(r => r.Capacity))
            {
                roomDescription.Capacity = DemoRooms.GetDemoRoomCapacity(room);
            }

            return Task.FromResult(roomDescription);
        }

        /// <summary>
        /// Returns a new two-entry collection on each call, so a caller's changes do not reach
        /// other callers.
        /// </summary>
        public Collection<ApiLocation> GetLocations()
        {
            return new Collection<ApiLocation>
            {
                new ApiLocation
                {
                    Id = 2,
                    Name = "New York"
                },
                new ApiLocation
                {
                    Id = 3,
                    Name = "London"
                }
            };

        }

        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            // Called before the lookup so that the tenant's stored EWS version reads Exchange2013.
            UpdateConfiguredExchangeVersion();

            DemoAppointments roomData;
            // A mailbox that is not a demo room gives an empty result, not an error.
            if (!RoomData.TryGetRoomDataByAddress(parentFolderId.Mailbox.Address, out roomData))
            {
                return new CustomFindItemsResults<AppointmentBase>();
            }

            return new CustomFindItemsResults<AppointmentBase>(
                roomData.SynthesizeAppointments(
                    new DateTimeRange(calendarView.StartDate, calendarView.EndDate)));
        }

        public override Task<NameResolutionCollectionBase> ResolveName(string nameToResolve)
        {
            UpdateConfiguredExchangeVersion();

            List<NameResolutionBase> resolutions = new List<NameResolutionBase>();

            DemoAppointments demoAppointments;
            // Yields at most one resolution. The input must match a demo room address, and the
            // result carries the room's stored address rather than the input text.
            if (RoomData.TryGetRoomDataByAddress(nameToResolve, out demoAppointments))
            {
                resolutions.Add(new CustomNameResolution(demoAppointments.MailBoxAddress));
            }

            return Task.FromResult<NameResolutionCollectionBase>(new CustomNameResolutionCollection(resolutions));
        }

        /// <summary>
        /// The new appointment is tied to this service and a fixed demo user; it joins a room's
        /// collection only through Save.
        /// </summary>
        public override AppointmentBase CreateAppointment()
        {
            return new DemoAppointment(this, DemoUsers.David);
        }

        /// <summary>
        /// Needs an appointment from CreateAppointment, because it is cast to DemoAppointment. A
        /// mailbox that is not a demo room throws InvalidOperationException.
        /// </summary>
        internal void Save(AppointmentBase appointment, FolderId parentFolderId)
        {
            DemoAppointments roomData;
            if (!RoomData.TryGetRoomDataByAddress(parentFolderId.Mailbox.Address, out roomData))
            {
                throw new InvalidOperationException();
            }

            roomData.Add((DemoAppointment)appointment);
        }

        internal void Delete(DemoAppointment demoAppointment)
        {
            // Finds the owning room from the appointment's Id and removes the appointment there.
            RoomData.GetRoomDataFor(demoAppointment.Id).Remove(demoAppointment);
        }

        protected override AppointmentBase BindAppointment(ItemId id)
        {
            try
            {
                // Single throws InvalidOperationException when no appointment, or more than one,
                // matches the UniqueId. The catch turns any InvalidOperationException raised here
                // into an ErrorItemNotFound service error.
                return RoomData.GetRoomDataFor(id).Single(appt => appt.Id.UniqueId == id.UniqueId);
            }
            catch (InvalidOperationException)
            {
                throw HelperExtensions.WrapAsServiceResponseException(ServiceError.ErrorItemNotFound);
            }
        }

        protected override Task<FolderBase> BindFolder(FolderId id)
        {
            DemoAppointments roomData;
            // An unknown mailbox surfaces as ErrorNonExistentMailbox; a known one gets a folder
            // over that room's appointments.
            if (!RoomData.TryGetRoomDataByAddress(id.Mailbox.Address, out roomData))
            {
                throw HelperExtensions.WrapAsServiceResponseException(ServiceError.ErrorNonExistentMailbox);
            }

            return Task.FromResult<FolderBase>(new DemoFolder(roomData));
        }

        protected override Task<Collection<EmailAddress>> GetRooms()
        {
            UpdateConfiguredExchangeVersion();
            return Task.FromResult(RoomData.GetRoomAddresses());
        }

        /// <summary>
        /// Writes the setting only when the stored string differs, so once the value is
        /// Exchange2013 a call only reads it.
        /// </summary>
        private void UpdateConfiguredExchangeVersion()
        {
            if (_tenant.GetConfigurationValue(cfg => cfg.EwsVersion) != ExchangeVersion.Exchange2013.ToString())
            {
                _tenant.UpdateConfigurationValue(cfg => cfg.EwsVersion, ExchangeVersion.Exchange2013.ToString());
            }
        }

        public async Task CreateDemoData(Tenant tenant)
        {
            // Resets the data source settings to trial defaults before the rooms are imported.
            tenant.UpdateDataSourceConfiguration(tenant.DataSourceConfiguration.GetTrialDefaults());
            tenant.UpdateConfigurationValue(cfg => cfg.EwsVersion, ExchangeVersion.Exchange2013_SP1.ToString());

            tenant.ImportRooms((await GetRooms()).Select(x => tenant.GetDataSource().ConvertToRoom(x))); // every data source's demo rooms, also where it has no room discovery

            // Each room display screen gets its room's demo image, capacity and description, and
            // the room is saved. The screen is then set to show the room image. An existing logo
            // is kept; only an empty one is replaced by the animated default.
            foreach (RoomDisplayScreen screen in tenant.GetScreens().OfType<RoomDisplayScreen>())
            {
                RoomAtDisplay room = screen.RoomAtDisplay;
                room.ImagePath = DemoRooms.GetDemoRoomImage(room);
                room.Capacity = DemoRooms.GetDemoRoomCapacity(room);
                room.Description = DemoRooms.GetDemoRoomDescription(room);
                tenant.SaveRoom(room);
                screen.ShowRoomImage = true;
                if (string.IsNullOrEmpty(screen.Logo))
                {
                    screen.Logo = "logo_animated.gif";
                }

                tenant.SaveScreen(screen);
            }

            // These screens find demo rooms by mailbox address, so they depend on the import
            // above. Reception lists all rooms, and each floor screen lists four.
            AddDemoReceptionScreen(tenant, "Reception", DemoRooms.AllRooms);

            AddDemoAreaScreen(tenant, "1st Floor", new List<string> { DemoRooms.MeetingRoom11, DemoRooms.MeetingRoom12, DemoRooms.MeetingRoom13, DemoRooms.MeetingRoom14 });
            AddDemoAreaScreen(tenant, "2nd Floor", new List<string> { DemoRooms.MeetingRoom21, DemoRooms.MeetingRoom22, DemoRooms.MeetingRoom23, DemoRooms.MeetingRoom24 });
        }

        /// <summary>
        /// Maps a view model holding language 1, the given name and the server's local time zone
        /// onto a new screen, then lists the rooms by id.
        /// </summary>
        private static void AddDemoReceptionScreen(Tenant tenant, string screenName, IEnumerable<string> roomNames)
        {
            EditExchangeReceptionScreenViewModel viewModel = new EditExchangeReceptionScreenViewModel();
            viewModel.LanguageId = 1;
            viewModel.Name = screenName;
            viewModel.TimeZoneId = Tallerel.TimeZoneInfoHelper.Local.Id;

            ReceptionDisplayScreen screen = new ReceptionDisplayScreen();
            viewModel.MapTo(screen);

            // Each name becomes its data source demo address, then the tenant room with that
            // mailbox address, then that room's Id.
            screen.IncludedRooms = roomNames
                .Select(name => tenant.GetRoomByMailBoxAddress(tenant.GetDataSource().GetDemoAddress(name).Address).Id)
                .Select(id => new IncludedRoom { Id = id })
                .ToList();

            tenant.SaveScreen(screen);
        }

        /// <summary>
        /// Same steps as the reception screen, but producing an area screen.
        /// </summary>
        private static void AddDemoAreaScreen(Tenant tenant, string screenName, IEnumerable<string> roomNames)
        {
            EditExchangeAreaScreenViewModel viewModel = new EditExchangeAreaScreenViewModel();
            viewModel.LanguageId = 1;
            viewModel.Name = screenName;
            viewModel.TimeZoneId = Tallerel.TimeZoneInfoHelper.Local.Id;

            AreaDisplayScreen screen = new AreaDisplayScreen();
            viewModel.MapTo(screen);

            screen.IncludedRooms = roomNames
                .Select(name => tenant.GetRoomByMailBoxAddress(tenant.GetDataSource().GetDemoAddress(name).Address).Id)
                .Select(id => new IncludedRoom { Id = id })
                .ToList();

            tenant.SaveScreen(screen);
        }
    }
}
