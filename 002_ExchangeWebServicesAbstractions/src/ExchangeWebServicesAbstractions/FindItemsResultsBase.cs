/*
 * Declares the shape of an item search result, typed by the wrapper item kind: items, highlight
 * terms, paging values and enumeration. The constructor is protected, so only subclasses create
 * instances. Each member throws NotImplementedException unless a subclass overrides it, as
 * FindItemsResultsWrapper does.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ExchangeWebServicesAbstractions
{
    public class FindItemsResultsBase<TItem> : IEnumerable<TItem> where TItem : ItemBase
    {
        protected FindItemsResultsBase()
        {
        }

        #region Properties

        public virtual Collection<TItem> Items => throw new NotImplementedException();
        public virtual Collection<HighlightTerm> HighlightTerms => throw new NotImplementedException();
        public virtual bool MoreAvailable => throw new NotImplementedException();
        public virtual int? NextPageOffset => throw new NotImplementedException();
        public virtual int TotalCount => throw new NotImplementedException();

        #endregion

        #region Enumeration

        public virtual IEnumerator<TItem> GetEnumerator()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Routes the non-generic enumerator to the virtual generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
