/*
 * Overridable surface over an EWS user configuration: its name, parent folder and item id,
 * dictionary, XML and binary payloads, a dirty flag, and save, update, delete and load. Members
 * throw NotImplementedException until a subclass overrides them, and the protected constructor
 * allows only subclasses to be created. The static Bind overloads get an instance from an
 * ExchangeBaseService instead of constructing one.
 */
namespace ExchangeWebServicesAbstractions
{
    using Microsoft.Exchange.WebServices.Data;
    using System;

    public class UserConfigurationBase
    {
        protected UserConfigurationBase()
        {
        }

        public virtual string Name => throw new NotImplementedException(); 
        public virtual FolderId ParentFolderId => throw new NotImplementedException();
        public virtual ItemId ItemId => throw new NotImplementedException();

        public virtual UserConfigurationDictionary Dictionary => throw new NotImplementedException();
        /// <summary>
        /// Both accessors throw by default, so a subclass that needs reads and writes must override
        /// the getter and the setter.
        /// </summary>
        public virtual byte[] XmlData { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual byte[] BinaryData { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public virtual bool IsDirty => throw new NotImplementedException();

        /// <summary>
        /// Both Bind overloads only pass their arguments to the service's matching Bind, so the
        /// result and any failure come from that service.
        /// </summary>
        public static UserConfigurationBase Bind(ExchangeBaseService service,string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            return service.Bind(name, parentFolderId, properties);
        }
        public static UserConfigurationBase Bind(ExchangeBaseService service, string name, WellKnownFolderName parentFolderName, UserConfigurationProperties properties)
        {
            return service.Bind(name, parentFolderName, properties);
        }

        public virtual void Save(string name, FolderId parentFolderId)
        {
            throw new NotImplementedException();
        }

        public virtual void Save(string name, WellKnownFolderName parentFolderName)
        {
            throw new NotImplementedException();
        }

        public virtual void Update()
        {
            throw new NotImplementedException();
        }
        public virtual void Delete()
        {
            throw new NotImplementedException();
        }

        public virtual void Load(UserConfigurationProperties properties)
        {
            throw new NotImplementedException();
        }
    }
}
