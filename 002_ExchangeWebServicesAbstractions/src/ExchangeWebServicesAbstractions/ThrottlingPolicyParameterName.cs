/*
 * Throttling policy parameter names, with Unknown (0) as the default value.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum ThrottlingPolicyParameterName
    {
        Unknown = 0,
        EWSMaxConcurrency = 1,
        EwsMaxSubscriptions = 2,
        EWSFindCountLimit = 3,
        HangingConnectionLimit = 4
    }
}
