/*
 * Abstract calendar folder whose static Bind helpers ask the given service to bind a folder by id
 * or well-known name, optionally with a property set. Each helper then casts the result to this
 * type.
 */
namespace ExchangeWebServicesAbstractions;

using Microsoft.Exchange.WebServices.Data;
using System;
public abstract class CalendarFolderBase : FolderBase
{
    /// <summary>
    /// This is the only awaited overload. The cast follows the await, so a non-calendar folder
    /// faults the returned task with InvalidCastException.
    /// </summary>
    public static async System.Threading.Tasks.Task<CalendarFolderBase> Bind(ExchangeBaseService service, FolderId id)
        => (CalendarFolderBase)await service.BindFolder(id);

    public static CalendarFolderBase Bind(ExchangeBaseService service, WellKnownFolderName name)
        => (CalendarFolderBase)service.BindFolder(name);

    public static CalendarFolderBase Bind(ExchangeBaseService service, FolderId id, PropertySet propertySet)
        => (CalendarFolderBase)service.BindFolder(id, propertySet);

    public static CalendarFolderBase Bind(ExchangeBaseService service, WellKnownFolderName name, PropertySet propertySet)
        => (CalendarFolderBase)service.BindFolder(name, propertySet);

    public virtual FindItemsResultsBase<AppointmentBase> FindAppointments(CalendarView view)
    {
        throw new NotImplementedException();
    }
}
