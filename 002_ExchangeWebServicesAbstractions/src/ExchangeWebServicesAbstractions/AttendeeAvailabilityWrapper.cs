/*
 * Adapts an EWS AttendeeAvailability response to the abstract base. Each status, error and
 * availability member is forwarded straight to the wrapped object. Calendar events are the
 * exception: they are re-wrapped as CalendarEventWrapper instances on first read.
 */
namespace ExchangeWebServicesAbstractions;

using System;
using System.Collections.ObjectModel;
using System.Linq;

using CalendarEventCollection = System.Collections.ObjectModel.Collection<CalendarEventBase>;

public class AttendeeAvailabilityWrapper : AttendeeAvailabilityBase
{
    private readonly Microsoft.Exchange.WebServices.Data.AttendeeAvailability _response;
    /// <summary>
    /// Built once, on the first read of CalendarEvents. Lazy's default thread-safe mode runs the
    /// factory a single time, so every later read returns the same collection, a snapshot taken at
    /// that first read.
    /// </summary>
    private readonly Lazy<CalendarEventCollection> _calendarEvents;

    public AttendeeAvailabilityWrapper(Microsoft.Exchange.WebServices.Data.AttendeeAvailability response)
    {
        if (response == null) throw new ArgumentNullException(nameof(response));
        _response = response;
        // ToList<CalendarEventBase> upcasts each wrapper to match Collection<CalendarEventBase>.
        // For example, a response with three events gives three wrappers in the same order.
        _calendarEvents = new(() => new(_response.CalendarEvents.Select(x => new CalendarEventWrapper(x)).ToList<CalendarEventBase>()));
    }

    public override CalendarEventCollection CalendarEvents => _calendarEvents.Value;
    public override Collection<Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus> MergedFreeBusyStatus => _response.MergedFreeBusyStatus;
    public override Microsoft.Exchange.WebServices.Data.FreeBusyViewType ViewType => _response.ViewType;
    public override Microsoft.Exchange.WebServices.Data.WorkingHours WorkingHours => _response.WorkingHours;

    public override Microsoft.Exchange.WebServices.Data.ServiceResult Result => _response.Result;

    public override Microsoft.Exchange.WebServices.Data.ServiceError ErrorCode => _response.ErrorCode;

    public override string ErrorMessage => _response.ErrorMessage;

    public override System.Collections.Generic.IDictionary<string, string> ErrorDetails => _response.ErrorDetails;

    public override System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase> ErrorProperties => _response.ErrorProperties;
}
