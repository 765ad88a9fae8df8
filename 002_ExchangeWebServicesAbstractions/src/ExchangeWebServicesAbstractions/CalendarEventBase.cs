/*
 * Abstract shape of one calendar event in a free/busy answer: start, end, legacy status and
 * details. Each getter throws NotImplementedException until a subclass overrides it.
 */
namespace ExchangeWebServicesAbstractions;

using System;

public abstract class CalendarEventBase
{
    public virtual DateTime StartTime => throw new NotImplementedException();
    public virtual DateTime EndTime => throw new NotImplementedException();
    public virtual Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus FreeBusyStatus => throw new NotImplementedException();
    public virtual Microsoft.Exchange.WebServices.Data.CalendarEventDetails Details => throw new NotImplementedException();
}
