/*
 * Enumerates terms with implicit values from zero; Unspecified comes last.
 */
namespace SyreTor.Localization;

public enum Terms
{
    Administrators,
    Bookers,
    Catering,
    CateringManagers,
    Equipment,
    FacilityManagers,
    Globally,
    Locally,
    Rooms,
    Secretaries,
    Unspecified
}
