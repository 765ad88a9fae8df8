/*
 * Looks up an existing streaming subscription by its id string.
 */
namespace ExchangeWebServicesAbstractions
{
   public interface IExchangeServiceWrapper
   {
      StreamingSubscriptionBase GetStreamingSubscriptionById(string subscriptionId);
   }
}
