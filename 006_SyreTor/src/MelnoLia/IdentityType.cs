/*
 * Lists the identity kinds a license may carry, numbered zero to three.
 */
namespace MelnoLia
{
    public enum IdentityType
    {
        ServerLicense=0,
        DomainLicense=1,
        IpLicense=2,
        NormalLicense=3,
    }
}
