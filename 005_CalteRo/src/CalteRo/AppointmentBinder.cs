/*
 * Loads extra properties onto appointments only when they lack them, using as few service calls as
 * it can. The public Bind and BindAll overloads check their arguments, wrap the appointments and a
 * service factory in a binder, and call the private Bind. That method expands both the wanted
 * property set and each appointment's already requested set into concrete properties. It collects
 * the indices of appointments whose current set does not cover the wanted one and reloads only
 * those in a single BindToItems call. Results keep the input order.
 */
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;
using Tallerel;
using CalteRo;
using System;
using System.Collections.Generic;
using System.Linq;
using ItemSchema = Microsoft.Exchange.WebServices.Data.ItemSchema;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    /// <summary>
    /// Provides a more general way of binding appointments by supporting any property set
    /// </summary>
    public class AppointmentBinder
    {
        /// <summary>
        /// Enumerated once, when Bind copies it into a list, so a lazy sequence is evaluated at
        /// that point.
        /// </summary>
        private readonly IEnumerable<AppointmentBase> _appointments;
        /// <summary>
        /// Invoked at most once per Bind, and only when some appointment needs reloading.
        /// </summary>
        private readonly Func<ExchangeBaseService> _serviceFactory;

        private AppointmentBinder(IEnumerable<AppointmentBase> appointments, Func<ExchangeBaseService> serviceFactory)
        {
            _appointments = appointments;
            _serviceFactory = serviceFactory;
        }

        /// <summary>
        /// What an IdOnly base set expands to, so only the Id plus any explicitly added properties
        /// count in the comparison.
        /// </summary>
        private static readonly IEnumerable<PropertyDefinitionBase> _idOnlyProperties = new List<PropertyDefinitionBase> { ItemSchema.Id };

        private IEnumerable<AppointmentBase> Bind(PropertySet propertySet)
        {
            // A copy, so entries can be replaced by index without touching the caller's sequence.
            var results = new List<AppointmentBase>(_appointments);

            var expansionCandidates = new List<int>();

            for (var i = 0; i < results.Count; i++)
            {
                var appointment = results[i];
                // Both sides are expanded the same way, so base sets compare by their concrete
                // members. For example, an appointment loaded with FirstClassProperties plus
                // StartTimeZone already covers a request for FirstClassProperties alone and is
                // skipped. A request that adds a property it lacks marks it for reloading.
                var expandedPropertySet = ExpandPropertySet(appointment, propertySet);
                var currentExpandedPropertySet = ExpandPropertySet(appointment, appointment.GetRequestedPropertySet());
                if (!currentExpandedPropertySet.IsSupersetOf(expandedPropertySet))
                {
                    expansionCandidates.Add(i);
                }
            }

            if (expansionCandidates.Count > 0)
            {
                var service = _serviceFactory();
                // The loop below pairs expandedItems[i] with expansionCandidates[i] by position,
                // so ids are kept in candidate order.
                var ids = expansionCandidates.Select(x => results[x].Id).ToList();
                var expandedItems = service.BindToItems(ids, propertySet).Select(x => x.Item).ToList();
                for (var i = 0; i < expansionCandidates.Count; i++)
                {
                    var index = expansionCandidates[i];
                    // A null or non-appointment response leaves the original appointment in
                    // results with its old properties, instead of throwing.
                    if (!(expandedItems[i] is AppointmentBase item))
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_76, "Binding of appointment yielded null - it might have been deleted!");
                        continue;
                    }
                    results[index] = item;
                }
            }
            return results;
        }

        private HashSet<PropertyDefinitionBase> ExpandPropertySet(AppointmentBase appointment, PropertySet propertySet)
        {
            // Appointments without a loaded AppointmentType count as Single, which drops the
            // recurrence properties from the expanded first-class set.
            if (!appointment.TryGetProperty(AppointmentSchema.AppointmentType, out AppointmentType appointmentType))
            {
                appointmentType = AppointmentType.Single;
            }

            // The base set decides the starting members: only Id for IdOnly, otherwise the
            // first-class properties for the appointment's server version and type.
            var result = new HashSet<PropertyDefinitionBase>(
                propertySet.BasePropertySet == BasePropertySet.IdOnly
                    ? _idOnlyProperties
                    : AppointmentProperties.GetFirstClassPropertiesForType(appointment.Service.RequestedServerVersion,
                        appointmentType));

            // Explicitly listed properties are added on top of the base members.
            propertySet.ForEach(p => result.Add(p));

            return result;
        }

        /// <summary>
        /// Binds the specified appointment.
        /// </summary>
        public static AppointmentBase Bind(AppointmentBase appointment, PropertySet propertySet)
        {
            // appointment.Service is read only if the factory is called, that is, only when a
            // reload is needed.
            return Bind(() => appointment.Service, appointment, propertySet);
        }

        /// <summary>
        /// Binds the specified service.
        /// </summary>
        public static AppointmentBase Bind(ExchangeBaseService service, AppointmentBase appointment, PropertySet propertySet)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            return Bind(() => service, appointment, propertySet);
        }

        /// <summary>
        /// Binds the specified service factory.
        /// </summary>
        public static AppointmentBase Bind(Func<ExchangeBaseService> serviceFactory, AppointmentBase appointment, PropertySet propertySet)
        {
            if (serviceFactory == null)
            {
                throw new ArgumentNullException(nameof(serviceFactory));
            }

            if (appointment == null)
            {
                throw new ArgumentNullException(nameof(appointment));
            }

            if (propertySet == null)
            {
                throw new ArgumentNullException(nameof(propertySet));
            }

            var binder = new AppointmentBinder(new[] { appointment }, serviceFactory);
            // A binder over one appointment always yields exactly one result.
            return binder.Bind(propertySet).Single();
        }

        /// <summary>
        /// Binds all appointments by doing it in as few requests as possible.
        /// </summary>
        public static IEnumerable<AppointmentBase> BindAll(ExchangeBaseService service, IEnumerable<AppointmentBase> appointments, PropertySet propertySet)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            return BindAll(() => service, appointments, propertySet);
        }

        /// <summary>
        /// Binds all appointments by doing it in as few requests as possible.
        /// </summary>
        public static IEnumerable<AppointmentBase> BindAll(Func<ExchangeBaseService> serviceFactory, IEnumerable<AppointmentBase> appointments, PropertySet propertySet)
        {
            if (serviceFactory == null)
            {
                throw new ArgumentNullException(nameof(serviceFactory));
            }

            if (appointments == null)
            {
                throw new ArgumentNullException(nameof(appointments));
            }

            if (propertySet == null)
            {
                throw new ArgumentNullException(nameof(propertySet));
            }

            var binder = new AppointmentBinder(appointments, serviceFactory);
            // Bind builds its list before returning, so any service request happens here rather
            // than on enumeration.
            return binder.Bind(propertySet);
        }
    }
}
