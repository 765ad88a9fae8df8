/*
 * Builds and holds the whole demo calendar as a case-insensitive map from room mailbox address to
 * that room's DemoAppointments. CreateDefaultDemoData fills the map at once. After that, every
 * access through RoomsData rebuilds it when any stored appointment started 24 hours or more ago,
 * so the seeded times keep following the clock. Large rooms get fixed hours on the UTC date, small
 * rooms get offsets from the current local minute, and the last two rooms get untimed appointments
 * that DemoAppointments.Add places at random. Room mailbox addresses come from the configured
 * IDataSource.
 */
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using RoomMate.Web.Domain;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RoomMate.Web.Demo;

namespace RoomMate.Web.DataSources.Demo
{
    public class DemoData
    {
        private readonly IDataSource _emulatedDataSource;

        public DemoExchangeService Service { get; }

        /// <summary>
        /// Each read checks for staleness and may rebuild, which discards any appointments added to
        /// or removed from the stored sets since the last build.
        /// </summary>
        private Dictionary<string, DemoAppointments> RoomsData
        {
            get
            {
                // The staleness check scans every appointment of every room on each access.
                if (_roomsData == null || DemoDataIsOutdated())
                {
                    ResetDemoData();
                }

                return _roomsData;
            }
        }

        private DemoData(IDataSource dataSource, DemoExchangeService service)
        {
            _emulatedDataSource = dataSource;
            Service = service;
        }

        /// <summary>
        /// The map is filled here so the instance is ready before first use; the private
        /// constructor alone leaves it null.
        /// </summary>
        public static DemoData CreateDefaultDemoData(DemoExchangeService service, IDataSource configuredDataSource)
        {
            var demoData = new DemoData(configuredDataSource, service);
            demoData.ResetDemoData();

            return demoData;
        }

        private void ResetDemoData()
        {
            // Case-insensitive keys let address lookups match regardless of the caller's letter
            // case.
            _roomsData = new Dictionary<string, DemoAppointments>(StringComparer.OrdinalIgnoreCase);

            // today is the UTC date at midnight, so the slots below are fixed hours of that date
            // before the constructor's ToUniversalTime conversion.
            var today = SystemTime.UtcNow().Date;
            // now is local time cut to the minute, so relative meetings start on whole minutes.
            DateTime now = GetLocalNow();

            Add(DemoRooms.BoardRoom,
                new DemoAppointment(Service, DemoUsers.David, "Executive meeting", today.AddHours(10), today.AddHours(11)),
                new DemoAppointment(Service, DemoUsers.Helen, "Sales strategy in Asia", today.AddHours(13), today.AddHours(13).AddMinutes(30)),
                new DemoAppointment(Service, DemoUsers.David, "Board meeting", today.AddHours(15), today.AddHours(17).AddMinutes(45)));

            Add(DemoRooms.Auditorium,
                new DemoAppointment(Service, DemoUsers.Jane, "Sales training", today.AddHours(08), today.AddHours(10)),
                new DemoAppointment(Service, DemoUsers.Elizabeth, "Economic outlook 2012", today.AddHours(11), today.AddHours(13)),
                new DemoAppointment(Service, DemoUsers.Nancy, "Product launch evaluation", today.AddHours(13).AddMinutes(30), today.AddHours(15)),
                new DemoAppointment(Service, DemoUsers.Helen, "TV campaign screening and party", today.AddHours(17).AddMinutes(45), today.AddHours(23).AddMinutes(45)));

            // One meeting is already running and ends in five minutes, and the next one follows
            // directly, so this room is busy now with a handover soon.
            Add(DemoRooms.MeetingRoom11,
                new DemoAppointment(Service, DemoUsers.Peter, "HR status meeting", now.AddHours(-1), now.AddMinutes(5)),
                new DemoAppointment(Service, DemoUsers.Margaret, "R&D planning", now.AddMinutes(5), now.AddHours(1)));

            Add(DemoRooms.MeetingRoom12,
                new DemoAppointment(Service, DemoUsers.Jim, "Budget follow-up", now.AddHours(2).AddMinutes(20), now.AddHours(2).AddMinutes(40)));

            Add(DemoRooms.MeetingRoom13,
                new DemoAppointment(Service, DemoUsers.Marleen, "Marketing advertising campaign", now.AddMinutes(5), now.AddMinutes(10)),
                new DemoAppointment(Service, DemoUsers.Antonio, "Recruitment - do not enter!", now.AddMinutes(15), now.AddMinutes(20)),
                new DemoAppointment(Service, DemoUsers.Marleen, "Online marketing follow-up", now.AddMinutes(25), now.AddMinutes(30)),
                new DemoAppointment(Service, DemoUsers.Antonio, "Company trip planning", now.AddMinutes(35), now.AddMinutes(40))
            );

            Add(DemoRooms.MeetingRoom14,
                new DemoAppointment(Service, DemoUsers.George, "Financial", now.AddMinutes(03), now.AddMinutes(06)),
                new DemoAppointment(Service, DemoUsers.Mary, "IT monthly status", now.AddMinutes(09), now.AddMinutes(12))
            );

            // Eight back-to-back three-minute meetings keep this room's status changing every few
            // minutes while the demo runs.
            Add(DemoRooms.MeetingRoom21,
                new DemoAppointment(Service, DemoUsers.Harry, "Operational planning", now.AddMinutes(03), now.AddMinutes(06)),
                new DemoAppointment(Service, DemoUsers.Martin, "Purchase dept. meeting", now.AddMinutes(06), now.AddMinutes(09)),
                new DemoAppointment(Service, DemoUsers.Harry, "Logo re-design evaluation", now.AddMinutes(09), now.AddMinutes(12)),
                new DemoAppointment(Service, DemoUsers.Martin, "Company birthday party committee", now.AddMinutes(12), now.AddMinutes(15)),
                new DemoAppointment(Service, DemoUsers.Harry, "Team retrospective", now.AddMinutes(15), now.AddMinutes(18)),
                new DemoAppointment(Service, DemoUsers.Harry, "YTD sales status", now.AddMinutes(18), now.AddMinutes(21)),
                new DemoAppointment(Service, DemoUsers.Harry, "Introducetion to Kibana / Elastic Search", now.AddMinutes(21), now.AddMinutes(24)),
                new DemoAppointment(Service, DemoUsers.Harry, "Fredagsøl", now.AddMinutes(24), now.AddMinutes(27))
            );

            Add(DemoRooms.MeetingRoom22,
                new DemoAppointment(Service, DemoUsers.Larry, "Production validation", now.AddMinutes(-3), now.AddMinutes(57)),
                new DemoAppointment(Service, DemoUsers.Charlotte, "QA review", now.AddMinutes(57), now.AddMinutes(117)),
                new DemoAppointment(Service, DemoUsers.Larry, "SCRUM planning poker session", now.AddMinutes(147), now.AddMinutes(177)),
                new DemoAppointment(Service, DemoUsers.Charlotte, "Towards a lean organization", now.AddMinutes(207), now.AddMinutes(267))
           );

            // No times are given, so DemoAppointments.Add assigns each one a random free slot
            // today.
            Add(DemoRooms.MeetingRoom23,

                new DemoAppointment(Service, DemoUsers.Christian)
                {
                    Subject = "Distributor review"

                },

                new DemoAppointment(Service, DemoUsers.Tony)
                {
                    Subject = "Market survey 2013"

                },

                new DemoAppointment(Service, DemoUsers.Christian)
                {
                    Subject = "The year ahead"

                },

                new DemoAppointment(Service, DemoUsers.Tony)
                {
                    Subject = "Employee of month nominees"

                }

            );

            Add(DemoRooms.MeetingRoom24,

                new DemoAppointment(Service, DemoUsers.Rodney)
                {
                    Subject = "Customer meeting"

                },

                new DemoAppointment(Service, DemoUsers.Maria)
                {
                    Subject = "Supplier issues"

                },

                new DemoAppointment(Service, DemoUsers.Rodney)
                {
                    Subject = "Construction planning"

                },

                new DemoAppointment(Service, DemoUsers.Maria)
                {
                    Subject = "PKI analysis"

                }

            );
        }

        /// <summary>
        /// The address lookup ignores case and may trigger a rebuild first.
        /// </summary>
        public bool TryGetRoomDataByAddress(string mailBoxAddress, out DemoAppointments roomData)
        {
            return RoomsData.TryGetValue(mailBoxAddress, out roomData);
        }

        /// <summary>
        /// The list follows dictionary enumeration order, one address per room.
        /// </summary>
        public Collection<EmailAddress> GetRoomAddresses()
        {
            return new Collection<EmailAddress>(RoomsData.Values.Select(x => x.MailBoxAddress).ToList());
        }

        /// <summary>
        /// Example: a local time of 14:37:52.3 becomes 14:37:00 on the same date.
        /// </summary>
        private DateTime GetLocalNow()
        {
            DateTime localNow = SystemTime.Now;
            return localNow.Date + new TimeSpan(localNow.TimeOfDay.Hours, localNow.TimeOfDay.Minutes, 0);
        }

        /// <summary>
        /// Compares UTC now with each stored Start. Example: a meeting seeded at 10:00 makes the
        /// data stale at 10:00 the next day.
        /// </summary>
        private bool DemoDataIsOutdated()
        {
            var localNow = SystemTime.UtcNow();
            return _roomsData.Values.Any(room => room.Any(appointment => localNow - appointment.Start >= new TimeSpan(24, 0, 0)));
        }

        /// <summary>
        /// Scans rooms in turn and returns the first whose stored appointments include one with the
        /// same UniqueId. It matches only ids held in the stored sets and throws
        /// InvalidOperationException when none matches.
        /// </summary>
        public DemoAppointments GetRoomDataFor(ItemId itemId)
        {
            foreach (var mailboxName in RoomsData.Keys)
            {
                var room = RoomsData[mailboxName];
                if (room.Any(appt => appt.Id.UniqueId == itemId.UniqueId))
                {
                    return room;
                }
            }

            throw new InvalidOperationException("No data was found for ItemId: " + itemId);
        }

        /// <summary>
        /// The key is the address from the data source, so a later room with the same address
        /// replaces the earlier one.
        /// </summary>
        private void Add(string roomName, params DemoAppointment[] appointments)
        {
            var roomData = new DemoAppointments(_emulatedDataSource.GetDemoAddress(roomName), appointments);
            RoomsData[roomData.MailBoxAddress.Address] = roomData;
        }

        /// <summary>
        /// Null until ResetDemoData runs.
        /// </summary>
        private Dictionary<string, DemoAppointments> _roomsData;
    }
}
