/*
 * Wraps native name resolution results so callers get abstract NameResolutionBase items carrying
 * their mailbox. The collection wrapper converts every native resolution into a
 * NameResolutionWrapper at construction, and serves Count and enumeration from that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions
{
    public abstract class NameResolutionBase
    {
        public virtual EmailAddress Mailbox => throw new NotImplementedException();
    }

    /// <summary>
    /// Count and the generic enumerator throw until overridden; the non-generic enumerator forwards
    /// to the generic one.
    /// </summary>
    public abstract class NameResolutionCollectionBase : IEnumerable<NameResolutionBase>
    {
        public virtual int Count => throw new NotImplementedException();
        public virtual IEnumerator<NameResolutionBase> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NameResolutionWrapper : NameResolutionBase
    {
        private readonly NameResolution _resolution;
        public NameResolutionWrapper(NameResolution resolution) { _resolution = resolution ?? throw new ArgumentNullException(nameof(resolution)); }
        public override EmailAddress Mailbox => _resolution.Mailbox;
    }

    public class NameResolutionCollectionWrapper : NameResolutionCollectionBase
    {
        private readonly List<NameResolutionBase> _resolutions;
        /// <summary>
        /// Wrapping is eager: an empty native collection gives Count 0, and each
        /// NameResolutionWrapper rejects a null resolution with ArgumentNullException.
        /// </summary>
        public NameResolutionCollectionWrapper(NameResolutionCollection resolutions) { _resolutions = resolutions.Select(r => (NameResolutionBase)new NameResolutionWrapper(r)).ToList(); }
        public override int Count => _resolutions.Count;
        public override IEnumerator<NameResolutionBase> GetEnumerator() => _resolutions.GetEnumerator();
    }
}
