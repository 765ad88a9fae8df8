/*
 * Contract for reading and reshaping named collections of stored items in place. Whole collections
 * are read, written or removed, and item properties are added, removed, renamed or set. The
 * overloads that take an index act on one item by position, and the others act on every item.
 * ChangePropertyValue touches only the items whose TShape view matches the predicate.
 */
using System;
using System.Collections.Generic;
using Tallerel.IO;

namespace Tallerel.Persistence.Xml
{
    public interface IStorageTransformationProvider
    {
        DirectoryPath StoragePath { get; }

        bool Exists(string collectionName);

        IEnumerable<T> ReadCollection<T>(string collectionName);

        void AddCollection<T>(string collectionName, IEnumerable<T> items, string typeName = null);

        void AddCollectionItem(string collectionName, object item, string typeName = null);

        void RemoveCollection(string collectionName);

        void AddProperty<T>(string collectionName, string propertyName, T value);

        void AddProperty<T>(string collectionName, int index, string propertyName, T value);

        void RemoveProperty(string collectionName, string propertyName);

        void RemoveProperty(string collectionName, int index, string propertyName);

        void RenameProperty(string collectionName, string oldPropertyName, string newPropertyName);

        void ChangePropertyValue<TShape, TValue>(string collectionName, string propertyName, TValue value, Func<TShape, bool> predicate);
    }
}
