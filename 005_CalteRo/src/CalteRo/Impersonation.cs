/*
 * Scopes EWS impersonation. The constructor records the service's current impersonated user and
 * anchor mailbox header, then switches both to the new user, and Dispose writes the recorded
 * values back. Nested scopes restore correctly only when they are disposed in the reverse order of
 * creation.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using ExchangeWebServicesAbstractions;

namespace CalteRo
{
    public class Impersonation : IDisposable
    {
        readonly ExchangeBaseService _service;
        readonly ImpersonatedUserId _previousImpersonatedUser;
        readonly string _previousAnchorMailboxHeader;

        public Impersonation(ExchangeBaseService service, ImpersonatedUserId impersonatedUserId)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (impersonatedUserId == null)
                throw new ArgumentNullException(nameof(impersonatedUserId));
            if (impersonatedUserId.Id == null)
                throw new ArgumentNullException("impersonatedUserId.Id");

            _service = service;
            _previousImpersonatedUser = service.ImpersonatedUserId;
            _previousAnchorMailboxHeader = service.GetAnchorMailbox();
            service.ImpersonatedUserId = impersonatedUserId;
            // Only SMTP ids set the anchor header; other id types leave the previous header in
            // place until Dispose.
            if (impersonatedUserId.IdType == ConnectingIdType.SmtpAddress)
            {
                service.SetAnchorMailbox(impersonatedUserId.Id);
            }
        }

        public void Dispose()
        {
            _service.ImpersonatedUserId = _previousImpersonatedUser;
            _service.SetAnchorMailbox(_previousAnchorMailboxHeader);
        }
    }
}
