/*
 * Gives folders an overridable shape and wraps native Folder and CalendarFolder objects behind it.
 * FolderBase's static Bind and TryBind delegate to the service's BindFolder(FolderId); TryBind
 * turns a server error response into a false flag. Each wrapper keeps the native folder and the
 * service wrapper it came from, and forwards schema, load and property reads to the native folder.
 * Permissions and appointment search results are wrapped anew on every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public abstract class FolderBase : ServiceObjectBase
    {
        public virtual EffectiveRights EffectiveRights => throw new NotImplementedException();
        public virtual FolderPermissionCollectionBase Permissions => throw new NotImplementedException();

        /// <summary>
        /// Returns the service's task directly. If the service subclass has not overridden
        /// BindFolder(FolderId), the NotImplementedException is thrown here synchronously rather
        /// than inside a task.
        /// </summary>
        public static Task<FolderBase> Bind(ExchangeBaseService service, FolderId id) => service.BindFolder(id);

        /// <summary>
        /// Item1 tells whether the bind succeeded; when it is false, Item2 is null.
        /// </summary>
        public static async Task<Tuple<bool, FolderBase>> TryBind(ExchangeBaseService service, FolderId id)
        {
            // Only ServiceResponseException is caught, so an error response from the server gives
            // (false, null). NotImplementedException, network failures and any other exception
            // still reach the caller, including those thrown synchronously by BindFolder.
            try
            {
                return Tuple.Create(true, await service.BindFolder(id));
            }
            catch (ServiceResponseException)
            {
                // The cast gives Tuple.Create a FolderBase type argument, so both branches produce
                // Tuple<bool, FolderBase>.
                return Tuple.Create(false, (FolderBase)null);
            }
        }
    }

    /// <summary>
    /// Enumerates the library's FolderPermission objects directly; only the collection itself is
    /// abstracted.
    /// </summary>
    public abstract class FolderPermissionCollectionBase : IEnumerable<FolderPermission>
    {
        public virtual IEnumerator<FolderPermission> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FolderPermissionCollectionWrapper : FolderPermissionCollectionBase
    {
        private readonly FolderPermissionCollection _permissions;
        /// <summary>
        /// Rejects null, so if a native folder's Permissions is null, the Permissions property of
        /// either folder wrapper throws ArgumentNullException.
        /// </summary>
        public FolderPermissionCollectionWrapper(FolderPermissionCollection permissions) { _permissions = permissions ?? throw new ArgumentNullException(nameof(permissions)); }
        public override IEnumerator<FolderPermission> GetEnumerator() => _permissions.GetEnumerator();
    }

    public class FolderWrapper : FolderBase, IServiceObjectWrapper
    {
        /// <summary>
        /// Native folder that every member forwards to; _service is handed back from Service so
        /// callers stay in the abstract service type.
        /// </summary>
        private readonly Folder _folder;
        private readonly AbstractExchangeServiceWrapper _service;
        public FolderWrapper(Folder folder, AbstractExchangeServiceWrapper service) { _folder = folder ?? throw new ArgumentNullException(nameof(folder)); _service = service ?? throw new ArgumentNullException(nameof(service)); }
        /// <summary>
        /// Explicit interface member that exposes the native object only to code that casts to
        /// IServiceObjectWrapper.
        /// </summary>
        ServiceObject IServiceObjectWrapper.ServiceObject => _folder;
        public override EffectiveRights EffectiveRights => _folder.EffectiveRights;
        /// <summary>
        /// Builds a new wrapper on every read, holding a reference to the native permissions
        /// collection, so enumeration sees that collection as it stands at that moment.
        /// </summary>
        public override FolderPermissionCollectionBase Permissions => new FolderPermissionCollectionWrapper(_folder.Permissions);
        public override bool IsDirty => _folder.IsDirty;
        public override bool IsNew => _folder.IsNew;
        public override ServiceObjectSchema Schema => _folder.Schema;
        public override ExchangeBaseService Service => _service;
        public override object this[PropertyDefinitionBase propertyDefinition] => _folder[propertyDefinition];
        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions() => _folder.GetLoadedPropertyDefinitions();
        /// <summary>
        /// Load calls go to the native folder, so properties read afterwards through the indexer or
        /// TryGetProperty reflect what that load fetched.
        /// </summary>
        public override void Load() => _folder.Load();
        public override void Load(PropertySet propertySet) => _folder.Load(propertySet);
        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue) => _folder.TryGetProperty(propertyDefinition, out propertyValue);
        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue) => _folder.TryGetProperty(propertyDefinition, out propertyValue);
    }

    /// <summary>
    /// Uses the same forwarding as FolderWrapper, adding FindAppointments for calendar folders.
    /// </summary>
    public class CalendarFolderWrapper : CalendarFolderBase, IServiceObjectWrapper
    {
        private readonly CalendarFolder _folder;
        private readonly AbstractExchangeServiceWrapper _service;
        public CalendarFolderWrapper(CalendarFolder folder, AbstractExchangeServiceWrapper service) { _folder = folder ?? throw new ArgumentNullException(nameof(folder)); _service = service ?? throw new ArgumentNullException(nameof(service)); }
        ServiceObject IServiceObjectWrapper.ServiceObject => _folder;
        /// <summary>
        /// Runs the native FindAppointments with the given view and wraps the results together with
        /// the service wrapper. Each call makes a new search and a new wrapper.
        /// </summary>
        public override FindItemsResultsBase<AppointmentBase> FindAppointments(CalendarView view) => new FindItemsResultsWrapper<AppointmentBase, Appointment>(_folder.FindAppointments(view), _service);
        public override EffectiveRights EffectiveRights => _folder.EffectiveRights;
        public override FolderPermissionCollectionBase Permissions => new FolderPermissionCollectionWrapper(_folder.Permissions);
        public override bool IsDirty => _folder.IsDirty;
        public override bool IsNew => _folder.IsNew;
        public override ServiceObjectSchema Schema => _folder.Schema;
        public override ExchangeBaseService Service => _service;
        public override object this[PropertyDefinitionBase propertyDefinition] => _folder[propertyDefinition];
        public override Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions() => _folder.GetLoadedPropertyDefinitions();
        public override void Load() => _folder.Load();
        public override void Load(PropertySet propertySet) => _folder.Load(propertySet);
        public override bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue) => _folder.TryGetProperty(propertyDefinition, out propertyValue);
        public override bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue) => _folder.TryGetProperty(propertyDefinition, out propertyValue);
    }
}
