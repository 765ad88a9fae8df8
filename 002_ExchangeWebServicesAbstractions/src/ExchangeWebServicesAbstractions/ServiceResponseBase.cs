/*
 * Declares abstract service response types: a single response with its result and error details,
 * and an indexable, enumerable collection of responses with an overall result. Every member throws
 * NotImplementedException until a subclass overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public abstract class ServiceResponseBase
    {
        public virtual ServiceResult Result => throw new NotImplementedException();
        public virtual ServiceError ErrorCode => throw new NotImplementedException();
        public virtual string ErrorMessage => throw new NotImplementedException();
        public virtual IDictionary<string, string> ErrorDetails => throw new NotImplementedException();
        public virtual Collection<PropertyDefinitionBase> ErrorProperties => throw new NotImplementedException();
    }

    /// <summary>
    /// ExchangeBaseService.BindToItems returns this type with GetItemResponseBase as TResponse.
    /// </summary>
    public abstract class ServiceResponseCollectionBase<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponseBase
    {
        public virtual int Count => throw new NotImplementedException();
        public virtual ServiceResult OverallResult => throw new NotImplementedException();
        /// <summary>
        /// A subclass should make the indexer and the enumerator agree, since callers may use
        /// either; the non-generic enumerator forwards to the generic one.
        /// </summary>
        public virtual TResponse this[int index] => throw new NotImplementedException();
        public virtual IEnumerator<TResponse> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
