/*
 * Carries an Exchange account and the exception that made its subscription fail, and rejects null
 * for either one. When the exception is a ServiceResponseException, its EWS error code is copied
 * into ErrorCode; otherwise ErrorCode keeps the enum's default value.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public class AccountSubscriptionFailedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; private set; }
        public Exception Error { get; private set; }
        public ServiceError ErrorCode { get; private set; }
        public AccountSubscriptionFailedEventArgs(ExchangeAccount account, Exception error)
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            this.Account = account;
            this.Error = error;

            // The as-cast gives null for any other exception type, so ErrorCode is left unset.
            ServiceResponseException serviceResponseException = error as ServiceResponseException;
            if (serviceResponseException != null)
            {
                this.ErrorCode = serviceResponseException.ErrorCode;
            }
        }
    }
}
