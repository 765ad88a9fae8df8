using Microsoft.Exchange.WebServices.Data;
using CalteRo.OAuth;
using System;
using System.Collections.Concurrent;
using CalteRo.Ews;

namespace CalteRo
{
  /// <summary>
  /// Loads/updates exchanges streaming subscriptions and tracks connections
  /// </summary>
  public interface IStreamingSubscriptionInfoProvider
  {
    /// <summary>
    /// Passing true asks for grouping information to be loaded again rather than reused.
    /// </summary>
    StreamingSubscriptionInfo GetSubscriptionInfo(ExchangeAccount account, bool refreshGroupingInformation);
  }

  /// <summary>
  /// Ensures the overal run status of the streaming subscription manager
  /// </summary>
  public interface IStreamingSubscriptionConnectionSucceededEventProvider
  {
    event EventHandler OnSubscriptionSuccessful;
  }
}
