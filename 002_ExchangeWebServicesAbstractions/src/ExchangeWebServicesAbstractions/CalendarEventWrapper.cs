/*
 * Exposes an EWS CalendarEvent through the abstract base. Each getter reads the wrapped event on
 * every call, with nothing cached.
 */
namespace ExchangeWebServicesAbstractions;

public class CalendarEventWrapper : CalendarEventBase
{
    private readonly Microsoft.Exchange.WebServices.Data.CalendarEvent _evt;

    public override System.DateTime StartTime => _evt.StartTime;

    public override System.DateTime EndTime => _evt.EndTime;

    public override Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus FreeBusyStatus => _evt.FreeBusyStatus;

    public override Microsoft.Exchange.WebServices.Data.CalendarEventDetails Details => _evt.Details;

    public CalendarEventWrapper(Microsoft.Exchange.WebServices.Data.CalendarEvent evt)
    {
        // Null is rejected here so that no getter can later hit a null field.
        if (evt == null) throw new System.ArgumentNullException(nameof(evt));
        _evt = evt;
    }
}
