using System.Web;

namespace SyreTor
{
    /// <summary>An HTTP module whose set-up is <see cref="OnInit"/>.</summary>
    public abstract class HttpModuleBase : IHttpModule
    {
        /// <summary>
        /// Each module instance belongs to one HttpApplication instance, so OnInit runs once per
        /// application instance.
        /// </summary>
        private bool _initialized;

        public void Init(HttpApplication context)
        {
            // Mono fills HttpApplication.Modules only after every module's Init: set up at this instance's first request.
            context.BeginRequest += (sender, e) =>
            {
                if (_initialized)
                    return;
                // The flag is set before OnInit, so OnInit is not run again for this instance even
                // if it throws.
                _initialized = true;
                OnInit(context);
            };
        }

        protected abstract void OnInit(HttpApplication context);

        public virtual void Dispose()
        {
        }
    }
}
