/*
 * Whether a tag originates from the display or the room.
 */
namespace SyreTor.Models
{
    public enum TagOrigin
    {
        Display,
        Room
    }
}
