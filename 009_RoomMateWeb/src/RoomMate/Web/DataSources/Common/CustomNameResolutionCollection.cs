/*
 * Name-resolution results copied into a private list when constructed, so later changes to the
 * source sequence do not show up here.
 */
using System.Collections;
using System.Collections.Generic;
using ExchangeWebServicesAbstractions;
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Common
{
    public class CustomNameResolutionCollection : NameResolutionCollectionBase
    {
        private readonly List<NameResolutionBase> _collection;

        public CustomNameResolutionCollection(IEnumerable<NameResolutionBase> collection)
        {
            _collection = new List<NameResolutionBase>(collection);
        }

        public override int Count => _collection.Count;

        /// <summary>
        /// Indexing follows List&lt;T&gt;: 0 to Count-1 is valid, and anything else throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual NameResolutionBase this[int index] => _collection[index];

        public override IEnumerator<NameResolutionBase> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }
    }
}
