/*
 * Adapts a native UserConfiguration to UserConfigurationBase by forwarding every property and
 * operation to it. Reads therefore reflect the native object's current state, and writes land on
 * it directly. The service wrapper passed in is kept alongside the native object.
 */
namespace ExchangeWebServicesAbstractions
{
    using Microsoft.Exchange.WebServices.Data;
    using System;

    public class UserConfigurationWrapper : UserConfigurationBase
    {
        /// <summary>
        /// Every call goes to this native object; the wrapper keeps no configuration state beyond
        /// the two references.
        /// </summary>
        private readonly UserConfiguration _userConfiguration;
        private readonly AbstractExchangeServiceWrapper _service;

        public UserConfigurationWrapper(UserConfiguration userConfiguration, AbstractExchangeServiceWrapper service)
        {
            if (userConfiguration == null)
            {
                throw new ArgumentNullException(nameof(userConfiguration));
            }
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            _userConfiguration = userConfiguration;
            _service = service;
        }

        public override string Name => _userConfiguration.Name;

        public override FolderId ParentFolderId => _userConfiguration.ParentFolderId;

        public override ItemId ItemId => _userConfiguration.ItemId;

        public override UserConfigurationDictionary Dictionary => _userConfiguration.Dictionary;

        public override byte[] XmlData
        {
            get
            {
                return _userConfiguration.XmlData;
            }
            set
            {
                // The wrapper adds nothing to the write; persisting it is left to Update or Save
                // on the same wrapper.
                _userConfiguration.XmlData = value;
            }
        }

        public override byte[] BinaryData
        {
            get
            {
                return _userConfiguration.BinaryData;
            }
            set
            {
                _userConfiguration.BinaryData = value;
            }
        }

        public override bool IsDirty => _userConfiguration.IsDirty;

        /// <summary>
        /// The two Save overloads differ only in how the parent folder is given, matching the
        /// native overloads one to one.
        /// </summary>
        public override void Save(string name, FolderId parentFolderId)
        {
            _userConfiguration.Save(name, parentFolderId);
        }

        public override void Save(string name, WellKnownFolderName parentFolderName)
        {
            _userConfiguration.Save(name, parentFolderName);
        }

        public override void Update()
        {
            _userConfiguration.Update();
        }

        public override void Delete()
        {
            _userConfiguration.Delete();
        }

        /// <summary>
        /// The properties argument selects which parts of the configuration the native Load
        /// fetches.
        /// </summary>
        public override void Load(UserConfigurationProperties properties)
        {
            _userConfiguration.Load(properties);
        }
    }
}
