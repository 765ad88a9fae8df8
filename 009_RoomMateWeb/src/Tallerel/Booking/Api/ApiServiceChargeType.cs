/*
 * Service charge modes with explicit values 0 to 2. Disabled is the default.
 */
namespace Tallerel.Booking.Api
{
    public enum ApiServiceChargeType
    {
        Disabled = 0,
        FixedPrice = 1,
        PerParticipant = 2
    }
}
