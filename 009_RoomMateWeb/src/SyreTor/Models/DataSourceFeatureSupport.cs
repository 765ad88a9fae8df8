/*
 * Unknown is 0, so an unset value reads as Unknown, not NotSupported.
 */
namespace SyreTor.Models
{
    public enum DataSourceFeatureSupport
    {
        Unknown,
        Supported,
        NotSupported
    }
}
