/*
 * Plain data holder pairing a tag name with its TagOrigin.
 */
using SyreTor.Models;

namespace RoomMate.Web.Domain
{
    public class Tag
    {
        public TagOrigin Origin { get; set; }

        public string Name { get; set; }
    }
}
