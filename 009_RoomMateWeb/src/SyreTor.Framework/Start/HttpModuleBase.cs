using System.Web;

namespace SyreTor
{
    /// <summary>An HTTP module whose set-up is <see cref="OnInit"/>.</summary>
    public abstract class HttpModuleBase : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            OnInit(context);
        }

        protected abstract void OnInit(HttpApplication context);

        public virtual void Dispose()
        {
        }
    }
}
