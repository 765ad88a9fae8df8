// Stand-in for the FeatureToggle library: IFeatureToggle, IBooleanToggleValueProvider and SimpleFeatureToggle as the web app calls them.
using System;

namespace FeatureToggle.Core
{
    public interface IFeatureToggle
    {
        bool FeatureEnabled { get; }
    }

    public interface IBooleanToggleValueProvider
    {
        bool EvaluateBooleanToggleValue(IFeatureToggle toggle);
    }
}

namespace FeatureToggle.Toggles
{
    using FeatureToggle.Core;

    public class SimpleFeatureToggle : IFeatureToggle
    {
        public IBooleanToggleValueProvider ToggleValueProvider { get; set; }

        public virtual bool FeatureEnabled =>
            (ToggleValueProvider ?? throw new InvalidOperationException("No ToggleValueProvider set on " + GetType().Name))
                .EvaluateBooleanToggleValue(this);
    }
}
