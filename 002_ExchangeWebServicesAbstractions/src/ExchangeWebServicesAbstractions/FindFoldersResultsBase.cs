/*
 * Defines the shape of a folder search result: a folder list, paging values and enumeration over
 * FolderBase. Every member is virtual and throws NotImplementedException unless a subclass
 * overrides it; FindFoldersResultsWrapper supplies the real values.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ExchangeWebServicesAbstractions
{
    public abstract class FindFoldersResultsBase : IEnumerable<FolderBase>
    {
        #region Properties

        public virtual Collection<FolderBase> Folders => throw new NotImplementedException();
        public virtual bool MoreAvailable => throw new NotImplementedException();
        public virtual int? NextPageOffset => throw new NotImplementedException();
        public virtual int TotalCount => throw new NotImplementedException();

        #endregion

        #region Enumeration

        public virtual IEnumerator<FolderBase> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The non-generic enumerator defers to the virtual generic one, so overriding that one
        /// covers both.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
