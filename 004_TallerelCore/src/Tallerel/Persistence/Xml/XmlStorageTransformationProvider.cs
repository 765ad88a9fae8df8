/*
 * Stores each named collection as an XML file under StoragePath, with a root <name>Collection
 * holding one element per item, and edits those files in place. Every change loads the whole
 * document, applies an edit to its root and saves it back through a temporary file.
 * XmlObjectMapper turns items into elements and back. The load, save, remove and existence methods
 * are virtual, so a subclass can change where documents live.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Tallerel.IO;
using Tallerel.Logging.LogEvents;
using Tallerel.Serialization;

namespace Tallerel.Persistence.Xml
{
    public class XmlStorageTransformationProvider : IStorageTransformationProvider
    {
        private const string TypeAttributeName = "type";

        public XmlStorageTransformationProvider(DirectoryPath storagePath)
        {
            StoragePath = storagePath ?? throw new ArgumentNullException(nameof(storagePath));
        }

        public DirectoryPath StoragePath { get; }

        /// <summary>
        /// A collection counts as existing even while only its .temp file is present, which matches
        /// the fallback in LoadCollectionDocument.
        /// </summary>
        public virtual bool Exists(string collectionName) => GetCollectionPath(collectionName).Exists || GetTemporaryCollectionPath(collectionName).Exists;

        public virtual XDocument LoadCollectionDocument(string collectionName)
        {
            var path = GetCollectionPath(collectionName);
            if (!path.Exists)
            {
                // a save was interrupted after the old file was removed: the new contents are in the .temp file
                path = GetTemporaryCollectionPath(collectionName);
            }

            using (var stream = path.OpenRead())
            using (var reader = XmlReader.Create(stream, Serializer.DefaultXmlReaderSettings))
            {
                return XDocument.Load(reader);
            }
        }

        public virtual void SaveCollectionDocument(string collectionName, XDocument document)
        {
            var temporaryPath = GetTemporaryCollectionPath(collectionName);
            // The new contents are written in full to the .temp file first, so the existing file
            // stays intact if writing fails.
            using (var stream = temporaryPath.OpenWrite(true))
            using (var writer = XmlWriter.Create(stream, Serializer.DefaultXmlWriterSettings))
            {
                document.Save(writer);
            }

            var path = GetCollectionPath(collectionName);
            // File.Move does not overwrite, so the old file is deleted first. Between these two
            // steps, only the .temp file holds the data.
            path.Delete();
            File.Move(temporaryPath.Path, path.Path);
        }

        public virtual void RemoveCollection(string collectionName)
        {
            // Both files are removed, so a leftover .temp file cannot make the collection reappear
            // through Exists.
            GetCollectionPath(collectionName).Delete();
            GetTemporaryCollectionPath(collectionName).Delete();
        }

        public IEnumerable<T> ReadCollection<T>(string collectionName)
        {
            if (!Exists(collectionName))
            {
                // A missing collection is logged at Info and read as empty instead of failing.
                Log.Info(ApplicationLogEvents.LegacyXmlStorageFileNotFound, "Collection '" + collectionName + "' not found in " + StoragePath);
                return Enumerable.Empty<T>();
            }

            // The whole document is mapped to T at once, so the returned list does not depend on
            // the file afterwards.
            return LoadCollectionDocument(collectionName).Root.Elements().Select(x => (T)XmlObjectMapper.FromElement(x, typeof(T))).ToList();
        }

        public void AddCollection<T>(string collectionName, IEnumerable<T> items, string typeName = null)
        {
            // Replaces any existing file. Item elements are named after the collection, so a
            // collection "User" gives <UserCollection> with <User> children.
            var root = new XElement(collectionName + "Collection", items.Select(x => CreateItem(collectionName, x, typeName)));
            SaveCollectionDocument(collectionName, new XDocument(root));
        }

        public void AddCollectionItem(string collectionName, object item, string typeName = null)
        {
            Transform(collectionName, root => root.Add(CreateItem(collectionName, item, typeName)));
        }

        public void AddProperty<T>(string collectionName, string propertyName, T value)
        {
            // Sets the property on every item and replaces any existing element of that name.
            Transform(collectionName, root => root.Elements().ToList().ForEach(x => SetProperty(x, propertyName, value)));
        }

        public void AddProperty<T>(string collectionName, int index, string propertyName, T value)
        {
            // index counts item elements from zero, and ElementAt throws if it is out of range.
            Transform(collectionName, root => SetProperty(root.Elements().ElementAt(index), propertyName, value));
        }

        public void RemoveProperty(string collectionName, string propertyName)
        {
            // Removes every child element with this name from every item; attributes written
            // through FromXmlAttribute are not touched.
            Transform(collectionName, root => root.Elements().Elements(propertyName).Remove());
        }

        public void RemoveProperty(string collectionName, int index, string propertyName)
        {
            Transform(collectionName, root => root.Elements().ElementAt(index).Elements(propertyName).Remove());
        }

        public void RenameProperty(string collectionName, string oldPropertyName, string newPropertyName)
        {
            // Matches are gathered before renaming, so the set being changed is fixed before any
            // name changes.
            Transform(collectionName, root => root.Elements().Elements(oldPropertyName).ToList().ForEach(x => x.Name = newPropertyName));
        }

        public void ChangePropertyValue<TShape, TValue>(string collectionName, string propertyName, TValue value, Func<TShape, bool> predicate)
        {
            // Each item is materialized as TShape only to test the predicate, so the predicate
            // sees values from before the change. The chosen elements are then edited as XML.
            Transform(collectionName, root => root.Elements()
                .Where(x => predicate((TShape)XmlObjectMapper.FromElement(x, typeof(TShape))))
                .ToList()
                .ForEach(x => SetProperty(x, propertyName, value)));
        }

        protected FilePath GetCollectionPath(string collectionName) => StoragePath.GetFile(collectionName + "Collection.xml");

        private FilePath GetTemporaryCollectionPath(string collectionName) => StoragePath.GetFile(collectionName + "Collection.xml.temp");

        /// <summary>
        /// Load, edit, save: if the edit throws, nothing is written. Exists is not checked here, so
        /// the collection must already be loadable.
        /// </summary>
        private void Transform(string collectionName, Action<XElement> transformation)
        {
            var document = LoadCollectionDocument(collectionName);
            transformation(document.Root);
            SaveCollectionDocument(collectionName, document);
        }

        private static XElement CreateItem(string collectionName, object item, string typeName)
        {
            var element = XmlObjectMapper.ToElement(collectionName, item);
            // The type name goes into a "type" attribute only when one is given.
            if (typeName != null)
                element.SetAttributeValue(TypeAttributeName, typeName);
            return element;
        }

        private static void SetProperty(XElement item, string propertyName, object value)
        {
            // Old elements with this name are removed first, so the property appears once, added
            // as the last child. A null value only removes it.
            item.Elements(propertyName).Remove();
            if (value != null)
                item.Add(XmlObjectMapper.ToElement(propertyName, value));
        }
    }
}
