/*
 * Base of the abstract folder and item types. It gives them overridable state flags, a schema, the
 * owning service, property loading and property reads, each throwing NotImplementedException until
 * overridden.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public abstract class ServiceObjectBase
    {
        protected ServiceObjectBase()
        {
        }

        public virtual bool IsDirty => throw new NotImplementedException();
        public virtual bool IsNew => throw new NotImplementedException();
        public virtual ServiceObjectSchema Schema => throw new NotImplementedException();
        public virtual ExchangeBaseService Service => throw new NotImplementedException();
        /// <summary>
        /// The indexer is read-only here, so wrappers can forward reads, but this type offers no
        /// way to write a property through it.
        /// </summary>
        public virtual object this[PropertyDefinitionBase propertyDefinition] => throw new NotImplementedException();
        public virtual Collection<PropertyDefinitionBase> GetLoadedPropertyDefinitions() => throw new NotImplementedException();
        public virtual void Load() => throw new NotImplementedException();
        public virtual void Load(PropertySet propertySet) => throw new NotImplementedException();
        /// <summary>
        /// When an override forwards to the native object, as FolderWrapper does, these return
        /// false instead of throwing for a property that was not loaded.
        /// </summary>
        public virtual bool TryGetProperty(PropertyDefinitionBase propertyDefinition, out object propertyValue) => throw new NotImplementedException();
        public virtual bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue) => throw new NotImplementedException();
    }
}
