/*
 * Tells DefaultLocalizer how to case a resolved string's first character; Default leaves it
 * unchanged.
 */
namespace Tallerel.Localization
{
    public enum ResourceFormat
    {
        Default,
        Capitalized,
        Uncapitalized
    }
}
