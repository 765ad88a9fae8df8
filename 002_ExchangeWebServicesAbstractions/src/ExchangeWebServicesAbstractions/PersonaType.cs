/*
 * Kinds of persona, with implicit values 0 to 4; the default is Unknown.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum PersonaType
    {
        Unknown,
        Person,
        DistributionList,
        Room,
        Resource
    }
}
