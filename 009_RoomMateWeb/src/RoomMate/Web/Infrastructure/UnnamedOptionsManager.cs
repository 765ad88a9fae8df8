using Microsoft.Extensions.Options;
using System.Threading;

namespace RoomMate.Web.Infrastructure
{
    /// <summary>
    /// Provides an implementation of IOptions that resolves the default-named
    /// TOptions from the IOptionsFactory, returning the same
    /// value for all invocations of Value.
    /// </summary>
    /// <typeparam name="TOptions">The options type.</typeparam>
    internal sealed class UnnamedOptionsManager<TOptions> : IOptions<TOptions> where TOptions : class, new()
    {
        private readonly IOptionsFactory<TOptions> _factory;

        private volatile object _syncObj;
        private volatile TOptions _value;

        /// <summary>
        /// Initializes a new instance of <see cref="UnnamedOptionsManager{TOptions}"/>.
        /// </summary>
        /// <param name="factory">The factory to use to create options.</param>
        public UnnamedOptionsManager(IOptionsFactory<TOptions> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// The default configured <typeparamref name="TOptions"/> instance.
        /// </summary>
        public TOptions Value
        {
            get
            {
                TOptions value = _value;
                if (value != null)
                {
                    return value;
                }

                // CompareExchange installs a lock object only if none exists and returns the
                // previous value. A null result means this thread's object won, so the trailing
                // read fetches it. Every thread thus locks the same object.
                lock (_syncObj ?? Interlocked.CompareExchange(ref _syncObj, new object(), null) ?? _syncObj)
                {
                    if (_value == null)
                    {
                        // Created at most once and cached for the instance's lifetime. If Create
                        // throws, _value stays null and the next read retries.
                        _value = _factory.Create(Microsoft.Extensions.Options.Options.DefaultName);
                    }
                    return _value;
                }
            }
        }
    }
}
