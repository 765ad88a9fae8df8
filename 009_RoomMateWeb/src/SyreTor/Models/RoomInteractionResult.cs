/*
 * Represents a room interaction outcome as a success or failure type with a message. Success
 * returns a new instance with an empty message on every access.
 */
namespace SyreTor.Models
{
	public class RoomInteractionResult
	{
		public RoomInteractionResultType Type { get; set; }

		public string MessageText { get; set; }

		public static RoomInteractionResult Success => new RoomInteractionResult
		{
			Type = RoomInteractionResultType.Success,
			MessageText = string.Empty
		};

		public static RoomInteractionResult Fail(string errorMessage) => new RoomInteractionResult
		{
			Type = RoomInteractionResultType.Fail,
			MessageText = errorMessage
		};
	}
}
