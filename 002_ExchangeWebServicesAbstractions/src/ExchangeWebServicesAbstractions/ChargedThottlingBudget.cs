/*
 * Names which account's throttling budget is charged; CallingAccount is 0, so it is the default
 * value.
 */
namespace ExchangeWebServicesAbstractions
{
   public enum ChargedThottlingBudget
   {
      CallingAccount = 0,
      TargetAccount = 1
   }
}
