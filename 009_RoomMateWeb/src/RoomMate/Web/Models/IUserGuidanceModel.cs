/*
 * User guidance: a message, a string-to-string Links dictionary, and a Status.
 */
using System.Collections.Generic;

namespace RoomMate.Web.Models
{
    public interface IUserGuidanceModel
    {
        string Message { get; }
        Dictionary<string, string> Links { get; }
        Status Status { get; }
    }
}
