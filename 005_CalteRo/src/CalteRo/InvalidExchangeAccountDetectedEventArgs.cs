/*
 * Event data naming an ExchangeAccount detected as invalid; the constructor rejects a null
 * account, and the property cannot change afterwards.
 */
namespace CalteRo
{
    using System;

    public class InvalidExchangeAccountDetectedEventArgs : EventArgs
    {
        public ExchangeAccount Account { get; }

        public InvalidExchangeAccountDetectedEventArgs(ExchangeAccount account)
        {
            if (account == null) { throw new ArgumentNullException(nameof(account)); }

            Account = account;
        }
    }
}
