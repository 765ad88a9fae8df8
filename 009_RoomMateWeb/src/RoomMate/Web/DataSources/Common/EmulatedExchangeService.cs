/*
 * Base for services that imitate the Exchange managed API without an Exchange server. It fixes the
 * reported version at Exchange2013, answers address and room-list lookups locally, and passes the
 * fuller EWS overloads on to simpler abstract members that subclasses implement. Invoke and
 * InvokeAsync wrap subclass work in an EmulatedAction so failures come out as EWS exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using SyreTor.Reflection;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.Common
{
    public abstract class EmulatedExchangeService : ExchangeBaseService, IExtendedExchangeService
    {
        public sealed override ExchangeVersion RequestedServerVersion => ExchangeVersion.Exchange2013;

        /// <summary>
        /// The email is returned unchanged as its own primary address, with no lookup.
        /// </summary>
        public sealed override Task<string> GetPrimarySmtpAddress(string email)
        {
            return Task.FromResult(email);
        }

        public abstract Task<RoomDescription> GetNativeRoomDescription(SyreTor.Models.RoomAtDisplay room);

        /// <summary>
        /// Always one fixed room list, created through TypeFactory. GetRooms ignores which list is
        /// asked for and returns every room the subclass gives.
        /// </summary>
        public sealed override EmailAddressCollection GetRoomLists()
        {
            var roomLists = TypeFactory.CreateInstance<EmailAddressCollection>();
            roomLists.Add(new EmailAddress("AllRooms", "allrooms@roomlists.example"));
            return roomLists;
        }

        public sealed override async Task<Collection<EmailAddress>> GetRooms(EmailAddress emailAddress)
        {
            return await GetRooms();
        }

        /// <summary>
        /// The search scope and the contact-details flag are dropped; only the name reaches the
        /// subclass.
        /// </summary>
        public sealed override async Task<NameResolutionCollectionBase> ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            return await ResolveName(nameToResolve);
        }

        public abstract override AppointmentBase CreateAppointment();
        public abstract override FindItemsResultsBase<AppointmentBase> FindAppointments(FolderId parentFolderId, CalendarView calendarView);

        /// <summary>
        /// The property set is ignored, so binding returns whatever the subclass builds for the id.
        /// </summary>
        protected sealed override AppointmentBase BindAppointment(ItemId id, PropertySet propertySet)
        {
            return BindAppointment(id);
        }

        protected abstract AppointmentBase BindAppointment(ItemId id);

        public abstract override Task<NameResolutionCollectionBase> ResolveName(string nameToResolve);

        protected abstract override Task<FolderBase> BindFolder(FolderId id);

        protected abstract Task<Collection<EmailAddress>> GetRooms();

        protected EmulatedAction Invoke(Action action)
        {
            return new EmulatedAction(action);
        }

        protected EmulatedAction<T> Invoke<T>(Func<T> action)
        {
            return new EmulatedAction<T>(action);
        }

        protected EmulatedAction<T> InvokeAsync<T>(Func<Task<T>> action)
        {
            return new EmulatedAction<T>(action);
        }
    }
}
