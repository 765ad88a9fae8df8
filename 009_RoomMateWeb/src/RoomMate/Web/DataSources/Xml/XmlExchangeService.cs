/*
 * Emulates an Exchange calendar service that reads a tenant's per-room XML files. FindAppointments
 * finds the room's file, validates it against the schema for its root namespace, builds an
 * XmlAppointment from each Event element, and keeps only those overlapping the requested window.
 * BindFolder returns a folder named after the room that the tenant administrator may review.
 * Creating, binding or resolving items and listing rooms throw NotSupportedException.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel.IO;
using SyreTor.Models;
using RoomMate.Web.DataSources.Common;
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.DataSources.Xml
{
    public class XmlExchangeService : EmulatedExchangeService
    {
        private readonly Tenant _tenant;


        public XmlExchangeService(Tenant tenant)
        {
            _tenant = tenant;
        }


        public override async Task<RoomMate.Web.Domain.RoomDescription> GetNativeRoomDescription(RoomAtDisplay room)
        {
            // Only the room id is set; this source has no native room details to add.
            var roomDescription = new RoomDescription(room.Id);
            // Awaiting a completed task makes the async method finish without doing any real
            // asynchronous work.
            await Task.CompletedTask;
            return roomDescription;
        }

        public override AppointmentBase CreateAppointment()
        {
            throw new NotSupportedException();
        }

        public override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            var address = parentFolderId.Mailbox.Address;
            // The file name comes from the mailbox address, e.g. address "R1" gives
            // "Room_R1_Data.xml", resolved through the tenant.
            var filePath = _tenant.GetFilePath("Room_" + address + "_Data.xml");

            if (!filePath.Exists)
            {
                // A room without a data file yields an empty result rather than an error.
                return new CustomFindItemsResults<AppointmentBase>();
            }

            // The room is looked up before the file is opened, so an unknown or duplicated address
            // throws even if the file exists.
            var room = GetRoomByAddress(address);
            using (var stream = filePath.OpenRead())
            {
                var schemaNs = string.Empty;
                // schemaNs receives the root element's namespace, and the child elements of each
                // Event are looked up in that namespace.
                var xmlDocument = System.Xml.Linq.XDocument.Load(CreateValidatingXmlReader(stream, out schemaNs));

                const string eventElementName = "Event";
                const string eventNamespace = "http://www.tallerel.com/Schemas/Display/1.0";
                // Event elements are matched in this fixed namespace, while their children use the
                // document's root namespace read above.
                var appointments = xmlDocument.Descendants(System.Xml.Linq.XName.Get(eventElementName, eventNamespace))
                    .Select(x =>
                    {
                        var organizerName = x.Element(System.Xml.Linq.XName.Get("Organizer", schemaNs)).Element(System.Xml.Linq.XName.Get("Person", schemaNs)).Value;
                        // Start and End are parsed with their offsets and converted to UTC, e.g.
                        // "10:00+02:00" becomes 08:00 UTC.
                        var appt = new XmlAppointment(this, room, organizerName)
                        {
                            EventId = x.Element(System.Xml.Linq.XName.Get("ID", schemaNs)).Value,
                            Start = System.DateTimeOffset.Parse(x.Element(System.Xml.Linq.XName.Get("Start", schemaNs)).Value).UtcDateTime,
                            End = System.DateTimeOffset.Parse(x.Element(System.Xml.Linq.XName.Get("End", schemaNs)).Value).UtcDateTime,
                            Subject = x.Element(System.Xml.Linq.XName.Get("Subject", schemaNs)).Value
                        };


                        var participantsElement = x.Element(System.Xml.Linq.XName.Get("Participants", schemaNs));

                        // Participants is optional. Each Person under it is added by name with the
                        // same placeholder address used for organizers.
                        if (participantsElement != null)
                        {
                            var participants = participantsElement.Elements(System.Xml.Linq.XName.Get("Person", schemaNs)).Select(p => new EmailAddress(p.Value, "foo@foo.org"));
                            appt.AddParticipants(participants);
                        }

                        return appt;
                    });

                var filterPeriod = new System.DateTimeRange (calendarView.StartDate, calendarView.EndDate);
                // An appointment is kept unless it starts after the window ends or ends before the
                // window starts. Touching edges count as overlap, e.g. window 9–10 keeps an
                // appointment from 10 to 11.
                return new CustomFindItemsResults<AppointmentBase>(appointments.Where(appt => !(filterPeriod.End < appt.Start || filterPeriod.Start > appt.End)));
            }
        }

        public override Task<NameResolutionCollectionBase> ResolveName(string nameToResolve)
        {
            throw new NotSupportedException();
        }

        protected override AppointmentBase BindAppointment(ItemId id)
        {
            throw new NotSupportedException();
        }

        protected override Task<FolderBase> BindFolder(FolderId id)
        {
            var room = GetRoomByAddress(id.Mailbox.Address);
            // Grants Reviewer level to the tenant administrator's email only, and this permission
            // is the folder's whole access list.
            var acl = new FolderPermission(_tenant.Administrator.Email, FolderPermissionLevel.Reviewer);
            FolderBase f = new CustomFolder(room.DisplayName, acl);
            return Task.FromResult(f);
        }

        private RoomAtDisplay GetRoomByAddress(string address)
        {
            // Single throws if no room, or more than one room, has this address.
            var room = _tenant.GetRooms().Single(x => x.Address == address);
            return room;
        }

        protected override Task<Collection<EmailAddress>> GetRooms()
        {
            throw new NotSupportedException();
        }

        private static System.Xml.XmlReader CreateValidatingXmlReader(Stream stream, out string namespaceUri)
        {
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream);
            // The first reader is moved to the root element only to learn its namespace, which
            // selects the schema set to load.
            reader.MoveToContent();
            namespaceUri = reader.NamespaceURI;
            var schemaSet = Schemas.LoadNamespaceSchema(namespaceUri);

            var readerSettings = new System.Xml.XmlReaderSettings()
            {
                ValidationType = System.Xml.ValidationType.Schema,
                Schemas = schemaSet
            };

            // The validating reader wraps the already positioned reader, so content is checked
            // against the loaded schemas as XDocument.Load reads it.
            var validatingReader = System.Xml.XmlReader.Create(reader, readerSettings);
            return validatingReader;
        }
    }
}
