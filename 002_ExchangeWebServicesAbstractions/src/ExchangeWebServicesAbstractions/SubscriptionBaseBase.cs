/*
 * Root of the subscription abstractions, with an id and a watermark that throw until overridden;
 * EditorBrowsable Never hides it from IntelliSense.
 */
namespace ExchangeWebServicesAbstractions
{
    using System;
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class SubscriptionBaseBase
    {

        public virtual string Id => throw new NotImplementedException();
        public virtual string Watermark => throw new NotImplementedException();
        protected virtual bool UsesWatermark => throw new NotImplementedException();
    }
}
