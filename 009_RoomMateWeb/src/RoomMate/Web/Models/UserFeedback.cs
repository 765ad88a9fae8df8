namespace RoomMate.Web.Models
{
    /// <summary>A message for the user about what an action did, passed on to the next page (e.g. through TempData).</summary>
    [System.Serializable]
    public class UserFeedback
    {
        /// <summary>
        /// Status and Message are set only here. Serializable lets the object sit in session state,
        /// which backs TempData.
        /// </summary>
        public UserFeedback(Status status, string message)
        {
            Status = status;
            Message = message;
        }

        public Status Status { get; }

        public string Message { get; }

        public static UserFeedback Success(string message) => new UserFeedback(Status.Success, message);

        public static UserFeedback Error(string message) => new UserFeedback(Status.Error, message);
    }
}
