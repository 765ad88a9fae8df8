/*
 * Contract for turning Localizable resource references into text in the culture reported by
 * CurrentCulture.
 */
using System.Globalization;

namespace Tallerel.Localization
{
    public interface ILocalizer
    {
        CultureInfo CurrentCulture { get; }

        string Localize(Localizable localizable);

        string Localize(Localizable localizable, params string[] args);
    }
}
