/*
 * Abstract view of one attendee's free/busy answer, built on the shared response base. Each member
 * throws NotImplementedException unless a subclass overrides it, so a subclass must override every
 * member its callers read.
 */
namespace ExchangeWebServicesAbstractions;

using System.Collections.ObjectModel;

public abstract class AttendeeAvailabilityBase : ServiceResponseBase
{
    public virtual Collection<CalendarEventBase> CalendarEvents => throw new System.NotImplementedException();
    public virtual Microsoft.Exchange.WebServices.Data.FreeBusyViewType ViewType => throw new System.NotImplementedException();
    public virtual Collection<Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus> MergedFreeBusyStatus => throw new System.NotImplementedException();
    public virtual Microsoft.Exchange.WebServices.Data.WorkingHours WorkingHours => throw new System.NotImplementedException();
}
