/*
 * Holds one status and one message for showing feedback to a user. Each Add method overwrites both
 * values, so only the latest call survives, and HasErrors reports whether that latest call set
 * Error.
 */
using System.Collections.Generic;
using SyreTor.Localization;
using RoomMate.Web.Models;

namespace RoomMate.Web.Models
{
    public abstract class AbstractUserGuidanceModel : IUserGuidanceModel
    {

        public Status Status { get; set; }

        public string Message { get; set; }

        public Dictionary<string, string> Links { get; set; }

        public void AddSuccess(string message)
        {
            Status = Status.Success;
            Message = message;
        }

        public void AddError(string message)
        {
            Status = Status.Error;
            Message = message;
        }

        /// <summary>
        /// Copies both values from the feedback object, so a null argument throws here.
        /// </summary>
        public void AddFeedback(UserFeedback feedBack)
        {
            Status = feedBack.Status;
            Message = feedBack.Message;
        }

        public bool HasErrors()
        {
            return Status == Status.Error;
        }
    }
}
