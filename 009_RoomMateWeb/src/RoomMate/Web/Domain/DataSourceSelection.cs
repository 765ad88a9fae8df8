/*
 * Base class for per-tenant data source settings. Subclasses validate and update the settings and
 * build the Exchange-style service, while this class decides how a service is created. Each demo
 * tenant gets one DemoExchangeService, kept in a static dictionary by tenant name and shared by
 * all instances. That entry is dropped when Tenant raises EvictingTenant. Other tenants get a
 * fresh service from CreateServiceImpl on every call.
 */
using ExchangeWebServicesAbstractions;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using SyreTor;
using SyreTor.Models;
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.Demo;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain;

public abstract class DataSourceConfiguration
{
    /// <summary>
    /// Keyed by tenant name and kept for the life of the process, so an entry leaves only through
    /// the eviction handler in the static constructor.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DemoExchangeService> DemoTenants = new ConcurrentDictionary<string, DemoExchangeService>();
        
    public abstract string Principal { get; }

    public abstract bool IsValid { get; }

    /// <summary>
    /// Provides the end user an overview of the issue that prevents tenant from loading correctly.
    /// </summary>
    public abstract string[] GetValidationErrors();

    internal abstract void Update(RawConfiguration configuration);

    public abstract DataSourceConfiguration GetTrialDefaults();

    public Tenant Tenant { get; }

    protected DataSourceConfiguration(Tenant tenant)
    {
        Tenant = tenant ?? throw new ArgumentNullException(nameof(tenant));
    }
        
    public virtual RoomDisplayScreen CreateRoomDisplay(RoomAtDisplay room)
    {
        return new RoomDisplayScreen
        {
            RoomAtDisplay = room
        };
    }

    public abstract DataSourceFeatureSupport GetFeatureSupport(DataSourceFeature feature);
    public abstract IEnumerable<Uri> GetServiceUris();
    protected abstract ExchangeBaseService CreateServiceImpl(ServiceScope scope);

    public ExchangeBaseService CreateService(ServiceScope scope)
    {
        // Demo tenants ignore the scope, so a demo call never returns null and its creation errors
        // are not caught here.
        if (Tenant.IsDemoTenant)
            return DemoTenants.GetOrAdd(Tenant.Name, CreateDemoService);
        try
        {
            return CreateServiceImpl(scope);
        }
        catch (Exception) when (!scope.ThrowOnCreationError)
        {
            // A failure becomes null only when the scope allows it; otherwise the exception from
            // CreateServiceImpl goes on to the caller.
            return null;
        }
    }

    static DataSourceConfiguration()
    {
        Tenant.EvictingTenant += (sender, args) =>
        {
            DemoTenants.TryRemove(args.Tenant.Name, out var _);
        };
    }

    private DemoExchangeService CreateDemoService(string name)
    {
        return new DemoExchangeService(Tenant);
    }
}
