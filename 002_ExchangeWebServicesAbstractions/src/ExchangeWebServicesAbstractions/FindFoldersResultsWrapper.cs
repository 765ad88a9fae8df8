/*
 * Presents native FindFoldersResults as FindFoldersResultsBase. The constructor wraps each
 * returned folder once through the service wrapper's CreateWrapperFor. The paging values are read
 * live from the native results on each access. Enumeration walks the folders wrapped in the
 * constructor, so it makes no further conversions.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ExchangeWebServicesAbstractions
{
    public class FindFoldersResultsWrapper : FindFoldersResultsBase
    {
        private readonly FindFoldersResults _results;
        private readonly List<FolderBase> _folders;

        public FindFoldersResultsWrapper(FindFoldersResults results, AbstractExchangeServiceWrapper service)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (service == null) throw new ArgumentNullException(nameof(service));

            _results = results;
            _folders = _results.Select(folder => service.CreateWrapperFor(folder)).ToList();
        }

        #region Properties

        /// <summary>
        /// Each access builds a new Collection object over the same list that the constructor
        /// prepared.
        /// </summary>
        public override Collection<FolderBase> Folders => new Collection<FolderBase>(_folders);
        public override bool MoreAvailable => _results.MoreAvailable;
        public override int? NextPageOffset => _results.NextPageOffset;
        public override int TotalCount => _results.TotalCount;

        #endregion

        #region Enumeration

        public override IEnumerator<FolderBase> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        #endregion
    }
}
