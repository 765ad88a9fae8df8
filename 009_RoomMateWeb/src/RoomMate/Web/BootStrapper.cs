/*
 * Sets up MVC, migrates storage and, when ASP.NET hosts the application, starts recurring
 * background jobs. InitializeApplication first sets the dependency resolver, controller factory,
 * default route, global license filter and type mappings. Migration then runs in three steps: the
 * database gets its initial migrations, each tenant folder's XML storage is migrated, and pending
 * database migrations run last. Only after that, and only with a current HTTP context, are the
 * periodic jobs queued. Each job loops with a delay until the host cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using Display.Migrations;
using RoomMate.Web.ActionFilters;
using RoomMate.Web.Analytics;
using RoomMate.Web.Data;
using RoomMate.Web.Domain;
using RoomMate.Web.Migration;
using RoomMate.Web.Tenancy;
using SyreTor;
using SyreTor.Localization.Resources;
using SyreTor.Services;
using Tallerel;
using Tallerel.InversionOfControl;
using Tallerel.IO;
using Tallerel.Logging.LogEvents;

namespace RoomMate.Web
{
    /// <summary>Starts the application: called once from <see cref="MvcApplication"/>.</summary>
    public class BootStrapper
    {
        /// <summary>
        /// The single instance. The private constructor below leaves no other way to get one.
        /// </summary>
        public static BootStrapper Instance { get; } = new BootStrapper();

        private BootStrapper()
        {
        }

        public void InitializeApplication()
        {
            DependencyResolver.SetResolver(new StructureMapDependencyResolver());
            ControllerBuilder.Current.SetControllerFactory(new RoomMateControllerFactory());
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            GlobalFilters.Filters.Add(new CheckLicenseAttribute());
            TypeMapConfig.RegisterMappings();

            // Storage is migrated before any job is queued, so the jobs start on the current
            // schema.
            MigrateStorage();

            if (HttpContext.Current == null)
                return; // not started by ASP.NET (tests): the jobs queue their work on its host, and under Mono even asking HostingEnvironment swaps in the web configuration

            // Mono's fastcgi/xsp servers leave HostingEnvironment without the host that QueueBackgroundWorkItem needs: make Mono's own
            var monoHost = typeof(HostingEnvironment).GetField("Host", BindingFlags.NonPublic | BindingFlags.Static);
            // When the field is absent or already holds a host, nothing is created. Passing true
            // lets Activator use a non-public constructor, and the new object is not kept here.
            if (monoHost != null && monoHost.GetValue(null) == null)
                Activator.CreateInstance(monoHost.FieldType, true);

            // Every runs its job at once and then after each interval, so the appointment cache is
            // filled right after start-up and then once a minute.
            Every(TimeSpan.FromMinutes(1), () => IoC.Resolve<IAppointmentCache>().StoreAllAppointmentsInCache());
            Every(TimeSpan.FromHours(1), () => IoC.Resolve<IRoomDescriptionCache>().UpdateAllRoomDescriptions());
            // Tenants with expired licenses are skipped. ToList takes a snapshot of the rest, and
            // each is then collected with a 30-minute span.
            Every(TimeSpan.FromHours(1), () => Tenant.GetAllTenants().Where(x => !x.License.IsExpired).ToList().ForEach(tenant => AnalyticsCollector.Collect(tenant, TimeSpan.FromMinutes(30))));
            // The idle-mail job is queued only when this setting is on.
            if (Constants.SendPollWarningAfterIdleMinutes)
                Every(TimeSpan.FromMinutes(1), SendIdleDisplayMails);
        }

        /// <summary>Creates or updates the database, and brings each tenant folder's XML storage (older versions) to the newest schema or into the database.</summary>
        private static void MigrateStorage()
        {
            // Initial migrations run before the folder loop, which may hand legacy data to the
            // database with its provider and connection string. Pending migrations run after the
            // loop.
            using (var context = IoC.Resolve<StorageContext>())
                context.ApplyInitialMigrations();

            foreach (var folder in TenantFolders())
            {
                // Each folder has its own try, so a failing folder is logged and the remaining
                // folders still migrate.
                try
                {
                    var migrator = new Migrator(folder) { UseTransactions = true };
                    if (migrator.IsNewInstallation)
                        continue; // no XML storage: the tenant lives in the database

                    // Legacy folders are moved into the database. Other folders keep their XML
                    // storage, and it is updated only when the migrator reports that migration is
                    // required.
                    if (LegacyMigrationHelper.IsLegacy(folder))
                        LegacyMigrationHelper.Migrate(folder, Constants.DatabaseProvider, Constants.DatabaseConnectionString);
                    else if (migrator.MigrationRequired)
                        migrator.Migrate();
                }
                catch (Exception ex)
                {
                    Log.Error(ApplicationLogEvents.HostingEnvironment, "Migration of the storage in " + folder.Path + " failed.", ex);
                }
            }

            using (var context = IoC.Resolve<StorageContext>())
                context.ApplyPendingMigrations();
        }

        private static IEnumerable<DirectoryPath> TenantFolders()
        {
            // A single-tenant install uses the storage root as its only folder.
            if (!Constants.IsMultiTenant)
                return new[] { Paths.StoragePath };

            // Only subfolders whose names start with "tenant_" count. A missing root gives no
            // folders instead of failing in GetDirectories.
            return Paths.StoragePath.Exists ? Paths.StoragePath.GetDirectories().Where(x => x.Name.StartsWith("tenant_")) : Enumerable.Empty<DirectoryPath>();
        }

        /// <summary>Mails each tenant's administrator once about the screens that stopped polling (<see cref="Constants.PollWarningAfterIdleMinutes"/>).</summary>
        private static void SendIdleDisplayMails()
        {
            foreach (var tenant in Tenant.GetAllTenants())
            {
                var administrator = tenant.Administrator;
                if (administrator == null)
                    continue;

                // The container is bound to this tenant, so the service reads status and sends
                // mail for this tenant.
                var service = ObjectFactory.Container.With(tenant).GetInstance<IDisplayNotificationService>();
                var status = service.GetDisplayStatus();
                // A tenant whose status shows no pending administrator mail is skipped.
                if (!status.AdminMailNotSent)
                    continue;

                // Only screens not yet mailed about are taken. Their names, one per line, form the
                // mail body.
                var screens = status.GetPollIdleDisplays().Where(x => !x.mailSentToAdmin).Select(x => x.screen).ToList();
                // Screens are marked and saved only when the send succeeds. After a failure they
                // are tried again on the next run; after a success, later runs do not mail about
                // them again.
                if (service.SendNotificationMail(administrator.Email, EmailResources.NoPollFromScreens, string.Join(Environment.NewLine, screens.Select(x => x.Name)), EmailPriority.High))
                    screens.ForEach(screen => { screen.HasSentIdleMail = true; tenant.SaveScreen(screen, false); });
            }
        }

        private static void Every(TimeSpan interval, Action job)
        {
            // The token is cancelled when the host shuts down. Cancellation during Task.Delay
            // throws out of the loop, rather than ending it at the while check.
            HostingEnvironment.QueueBackgroundWorkItem(async token =>
            {
                while (!token.IsCancellationRequested)
                {
                    // The catch keeps one failed run from ending the loop, so the next run still
                    // comes after the interval.
                    try
                    {
                        job();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ApplicationLogEvents.HostingEnvironment, "A periodic job failed.", ex);
                    }
                    await Task.Delay(interval, token);
                }
            });
        }
    }
}
