/*
 * Actions on a room booking. Book is 0, Reschedule is 4.
 */
namespace SyreTor.Models
{
    public enum RoomInteractionType
    {
        Book,
        Cancel,
        Confirm,
        EndNow,
        Reschedule
    }
}
