/*
 * Position of a floor plan image. Each member carries a LocalizedLabel pointing to a label key, so
 * its display text is localized. Left is 0 and therefore the default.
 */
namespace SyreTor.Models
{
    public enum FloorPlanImagePosition  // Left is default
    {
        [Localization.LocalizedLabel(Localization.Labels.Display_eBIG_BlockImage_DisplayOptions_Left)]
        Left,
        [Localization.LocalizedLabel(Localization.Labels.Display_eBIG_AreaMenu_DisplayOptions_Right)]
        Right,
        [Localization.LocalizedLabel(Localization.Labels.Display_eBIG_AreaMenu_DisplayOptions_Bottom)]
        Bottom
    }
}
