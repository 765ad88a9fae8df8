/*
 * Event data naming the Exchange account for which alias usage was detected; the constructor
 * rejects a null account.
 */
using System;

namespace CalteRo
{
    public class ExchangeAccountAliasUsageDetectedEventArgs
    {
        public ExchangeAccount Account { get; }

        public ExchangeAccountAliasUsageDetectedEventArgs(ExchangeAccount account)
        {
            if (account == null) throw new ArgumentNullException(nameof(account));
            this.Account = account;
        }
    }
}
