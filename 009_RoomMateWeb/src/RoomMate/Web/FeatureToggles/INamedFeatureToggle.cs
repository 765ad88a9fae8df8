/*
 * Adds a settable Name to the FeatureToggle library's IFeatureToggle.
 */
using FeatureToggle.Core;

namespace RoomMate.Web.FeatureToggles
{
    public interface INamedFeatureToggle : IFeatureToggle
    {
        string Name { get; set; }
    }
}
