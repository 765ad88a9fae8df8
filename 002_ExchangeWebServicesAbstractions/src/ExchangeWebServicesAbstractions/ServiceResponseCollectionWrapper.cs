/*
 * Presents a native EWS response collection as the library's ServiceResponseCollectionBase. Each
 * native response is turned into its wrapper type through the owning service wrapper's
 * CreateWrapperFor. Nothing is cached: Count and OverallResult are read from the native
 * collection, and every indexer access or enumeration step converts the response afresh.
 */
namespace ExchangeWebServicesAbstractions
{
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ServiceResponseCollectionWrapper<TResponse, TNativeResponse>
        : ServiceResponseCollectionBase<TResponse>
        where TResponse : ServiceResponseBase
        where TNativeResponse : ServiceResponse
    {
        private readonly ServiceResponseCollection<TNativeResponse> _responseCollection;
        private readonly AbstractExchangeServiceWrapper _service;

        public ServiceResponseCollectionWrapper(ServiceResponseCollection<TNativeResponse> responseCollection, AbstractExchangeServiceWrapper service)
        {
            if (responseCollection == null)
            {
                throw new ArgumentNullException(nameof(responseCollection));
            }
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            _responseCollection = responseCollection;
            _service = service;
        }

        public override int Count => _responseCollection.Count;

        public override ServiceResult OverallResult => _responseCollection.OverallResult;

        /// <summary>
        /// The index goes straight to the native collection, so an out-of-range value fails there
        /// before any conversion.
        /// </summary>
        public override TResponse this[int index] => _service.CreateWrapperFor<TResponse>(_responseCollection[index]);

        /// <summary>
        /// Select is lazy, so each response is converted only when the enumerator reaches it.
        /// </summary>
        public override IEnumerator<TResponse> GetEnumerator() =>
            _responseCollection
                .Select(nativeGroup => _service.CreateWrapperFor<TResponse>(nativeGroup))
                .GetEnumerator();

        private TResponse ConvertToWrapper(TNativeResponse nativeGroup) =>
            _service.CreateWrapperFor<TResponse>(nativeGroup);
    }
}
