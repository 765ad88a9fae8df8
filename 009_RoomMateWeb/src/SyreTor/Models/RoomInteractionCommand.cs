/*
 * Carries one room interaction request: the room, the kind of interaction, a duration and an
 * optional meeting id, with a loggable text form where a null MeetingId shows as N/A.
 */
namespace SyreTor.Models
{
	public class RoomInteractionCommand
	{
		public RoomInteractionType Type { get; set; }

		public int Duration { get; set; }

		public int RoomId { get; set; }

		public string MeetingId { get; set; }

		public override string ToString() => $"[Command: RoomId={RoomId}, Type={Type}, Duration={Duration}, MeetingId={MeetingId ?? "N/A"}]";
	}
}
