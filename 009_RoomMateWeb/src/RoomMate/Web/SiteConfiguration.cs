/*
 * Wires up the web application around a per-request tenant. The static accessors look up the
 * current tenant's data source, license and feature support again on every access. The
 * HttpApplication subclass sets process-wide settings in its static constructor, logs the root URL
 * once from the first request, gives each request a fresh activity id, and redirects
 * request-validation errors. The controller factory records tenant activity and sends uninhabited
 * tenants to setup or an invalid-name page. The StructureMap resolver registers the services,
 * picks a storage context by database provider, and sets up the caches with the options plumbing
 * they need.
 */
using System.Web;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Options;
using Tallerel.Data;
using Tallerel.InversionOfControl;
using Tallerel.Logging;
using SyreTor;
using SyreTor.Localization;
using SyreTor.MvcExtensions;
using SyreTor.Security;
using SyreTor.Services;
using SyreTor.Services.Impl;
using RoomMate.Web.Data;
using RoomMate.Web.Data.Caching;
using RoomMate.Web.Domain;
using RoomMate.Web.Helpers;
using RoomMate.Web.Infrastructure;
using RoomMate.Web.Security;
using RoomMate.Web.Services;
using RoomMate.Web.Tenancy;
using StructureMap;
using Tallerel.IO;
using System;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Diagnostics;
using Tallerel.Threading;
using SyreTor.Models;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using RoomMate.Web.Diagnostics;
using Tallerel;

namespace RoomMate.Web
{
    public class SiteConfiguration
    {
        /// <summary>
        /// Nothing is cached here: each access resolves the current tenant again, so the value
        /// follows whichever tenant the calling request belongs to.
        /// </summary>
        public static IDataSource DataSource => Tenant.GetCurrentTenant().GetDataSource();

        public static string DataSourceProductName => DataSource.ProductName;

        public static ApplicationLicense License => Tenant.GetCurrentTenant().License;

        /// <summary>
        /// Only Supported counts; every other DataSourceFeatureSupport value yields false.
        /// </summary>
        public static bool SupportsFeature(DataSourceFeature feature)
        {
            return (GetFeatureSupport(feature) == DataSourceFeatureSupport.Supported);
        }

        public static DataSourceFeatureSupport GetFeatureSupport(DataSourceFeature feature)
        {
            return Tenant.GetCurrentTenant().DataSourceConfiguration.GetFeatureSupport(feature);
        }
    }

    public class DataSourceAwareHelpAttribute : LocalizedHelpAttribute
    {
        public DataSourceAwareHelpAttribute(Helps help)
            : base(help)
        {
        }

        /// <summary>
        /// Supplies the current tenant's data source product name as the only format argument, so
        /// the same help text names whichever database product the tenant uses.
        /// </summary>
        protected override string[] GetArguments()
        {
            return new[] { SiteConfiguration.DataSourceProductName };
        }
    }

    public class MvcApplication : HttpApplication
    {
        private static readonly BootStrapper BootStrapper;
        /// <summary>
        /// Holds the root-URL logging action, which Application_BeginRequest runs through
        /// ExecuteOnce.
        /// </summary>
        private static readonly ExecuteOnce FirstRequestExecution;

        /// <summary>
        /// Reads HttpContext.Current.Server, so a current HTTP context must exist when the type is
        /// first used. Paths.Server is assigned before Paths.DefaultSampleImagesPath is read and
        /// before logging is configured with the same wrapper.
        /// </summary>
        static MvcApplication()
        {
            BootStrapper = BootStrapper.Instance;
            // SystemDefault lets the operating system choose the TLS versions for outgoing
            // connections made through ServicePointManager.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;

            HttpServerUtilityWrapper serverWrapper = new HttpServerUtilityWrapper(HttpContext.Current.Server);
            Paths.Server = serverWrapper;
            ResourceImageHelper.SampleImagesPath = Paths.DefaultSampleImagesPath;
            LogConfiguration.Configure(serverWrapper);

            // The root URL comes from a live request, so it is deferred to BeginRequest rather
            // than computed here.
            FirstRequestExecution = new ExecuteOnce(() =>
            {
                string rootUrl = AppHelper.ApplicationUrl(new HttpContextWrapper(HttpContext.Current).Request);
                Log.Info(UncategorizedLogEvents.Uncategorized_273, ProcessInfoHelper.FormatLogMessage($"Root URL is '{rootUrl}'"));
            });
        }

        protected void Application_Start()
        {
            // Stops MVC from adding its version response header; it is set before bootstrapping,
            // ahead of any request being served.
            MvcHandler.DisableMvcResponseHeader = true;
            BootStrapper.InitializeApplication();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            ApplicationShutdownReason reason = HostingEnvironment.ShutdownReason;

            Log.Info(UncategorizedLogEvents.Uncategorized_271,
                ProcessInfoHelper.FormatLogMessage("Application shut down at " + SystemTime.Now + ". Reason: " + reason.GetFriendlyMessage()));
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            FirstRequestExecution.Execute();

            // A new GUID per request lets trace output written during that request be grouped
            // through Trace.CorrelationManager.
            Trace.CorrelationManager.ActivityId = Guid.NewGuid();
        }

        /// <summary>
        /// Every unhandled error is logged. Only request-validation failures are cleared and
        /// redirected; other exceptions continue through normal ASP.NET error handling.
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            Exception exception = Server.GetLastError();

            Log.Error(Tallerel.Logging.LogEvents.ApplicationLogEvents.UnhandledError, "An unhandled exception occurred.", exception);

            if (exception is HttpRequestValidationException)
            {
                Server.ClearError();
                Response.Clear();
                string applicationUrl = AppHelper.ApplicationUrl().TrimEnd('/');
                string url = applicationUrl + "/Home/ValidationErrorPage";
                Response.Redirect(url);
            }
        }
    }

    public class RoomMateControllerFactory : ControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            Tenant tenant = Tenant.GetCurrentTenant();

            if (tenant != null)
            {
                // Updated on every controller resolution, including asset and setup requests.
                tenant.LastActivity = SystemTime.UtcNow();

                // An uninhabited tenant is rerouted unless it is already on setup or account
                // creation, the route matched no controller, or the request is for
                // WebAssetsController, so static assets still load on the setup page.
                if (tenant.IsUninhabited && !IsCreatingAccount(requestContext)
                    && controllerType != null
                    && controllerType.Name != "WebAssetsController"
                    )
                {
                    // Rewriting the route values makes the action invoker run the replacement
                    // action: a tenant with a legal name goes to Setup/Index, any other to
                    // Home/InvalidTenantName.
                    if (tenant.HasLegalTenantName)
                    {
                        requestContext.RouteData.Values["action"] = "Index";
                        requestContext.RouteData.Values["controller"] = "Setup";
                        controllerType = typeof(Controllers.SetupController);
                    }
                    else
                    {
                        requestContext.RouteData.Values["action"] = "InvalidTenantName";
                        requestContext.RouteData.Values["controller"] = "Home";
                        controllerType = typeof(Controllers.HomeController);
                    }
                }
            }

            return base.GetControllerInstance(requestContext, controllerType);
        }

        private bool IsCreatingAccount(RequestContext requestContext)
        {
            // Route values are lowercased, so "Account"/"Create" matches. Any action on the setup
            // controller counts as creating an account.
            string controller = (requestContext.RouteData.Values["controller"] as string).ToLower();
            if (controller == "setup")
                return true;

            string action = (requestContext.RouteData.Values["action"] as string).ToLower();
            return controller == "account" && action == "create";
        }
    }

    public class StructureMapDependencyResolver : BaseStructureMapDependencyResolver
    {
        public StructureMapDependencyResolver()
        {
            // Loads the registry into the global ObjectFactory each time a resolver is
            // constructed.
            ObjectFactory.Initialize(init => init.AddRegistry(new TallerelRegistry()));
        }

        private class TallerelRegistry : Registry
        {
            public TallerelRegistry()
            {
                For<IHttpContextProvider>().Use<HttpContextProvider>();
                // Singletons share one instance for the container's lifetime. Tenant is resolved
                // through a lambda, so each resolution gets the tenant of the current request.
                For<ITenantContext>().Use<TenantContext>().Singleton();
                For<Tenant>().Use(() => Tenant.GetCurrentTenant());
                For<IAuthenticationService>().Use<AuthenticationService>().Singleton();
                For<IEmailService>().Use<EmailService>();
                For<ICookieService>().Use<CookieService>();
                For<IEmailConfigurationProvider>().Use<EmailConfigurationProvider>().Singleton();
                For<IDisplayNotificationService>().Use<DisplayNotificationService>();
                For<IResourceImageManager>().Use<TenantImageManager>();

                // The storage context type follows the configured provider, and both kinds are
                // built with the same connection string.
                if (SyreTor.Constants.DatabaseProvider == DatabaseProvider.SqlServer)
                    For<StorageContext>().Use<SqlServerStorageContext>(() => new SqlServerStorageContext(Constants.DatabaseConnectionString));
                else
                    For<StorageContext>().Use<StorageContext>(() => new StorageContext(Constants.DatabaseConnectionString));

                For<IDataRepository>().Use<DatabaseDataRepository>();
                For<IRepositoryCache>().Use<MemoryRepositoryCache>().Singleton();

                For<IAppointmentCache>().Use<AppointmentCache>();
                For<IRoomDescriptionCache>().Use<RoomDescriptionCache>();

                For<IMemoryCache>().Use<MemoryCache>().Singleton();
                For<Microsoft.Extensions.Logging.ILoggerFactory>().Use(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance); // the 5.0 caches' greediest constructors take one
                // RedisCache, MemoryCache and MemoryDistributedCache take IOptions of their
                // settings, so the generic options types must be registered before those caches
                // can be built.
                AddOptions();
                // Redis backs the distributed cache when it is enabled. Otherwise an in-process
                // singleton is used, which is shared only within this process.
                if (Constants.IsDistributedCache)
                    AddStackExchangeRedisCache(Constants.RedisConnectionString);
                else
                    For<IDistributedCache>().Use<MemoryDistributedCache>().Singleton();
            }

            private void AddStackExchangeRedisCache(string redisConnectionString)
            {
                // Registered under the default name, so the unnamed IOptions<RedisCacheOptions>
                // sees this connection string. InstanceName is prefixed to every cache key.
                For<IConfigureOptions<RedisCacheOptions>>()
                    .Use(new ConfigureNamedOptions<RedisCacheOptions>(Options.DefaultName, options =>
                    {
                        options.Configuration = redisConnectionString;
                        options.InstanceName = "Display";
                    }))
                    .Singleton();

                For<IDistributedCache>().Use<RedisCache>().Singleton();
            }

            private void AddOptions()
            {
                // IOptions, IOptionsMonitor and the options cache are singletons. IOptionsSnapshot
                // and the factory are not, so they can produce fresh option instances.
                For(typeof(IOptions<>)).Use(typeof(UnnamedOptionsManager<>)).Singleton();
                For(typeof(IOptionsSnapshot<>)).Use(typeof(OptionsManager<>));
                For(typeof(IOptionsMonitor<>)).Use(typeof(OptionsMonitor<>)).Singleton();
                For(typeof(IOptionsFactory<>)).Use(typeof(OptionsFactory<>));
                For(typeof(IOptionsMonitorCache<>)).Use(typeof(OptionsCache<>)).Singleton();
            }
        }
    }
}
