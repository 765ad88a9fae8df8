/*
 * Stored activation code entity with an id and its text value.
 */
using Tallerel.Persistence;

namespace RoomMate.Web.Tenancy
{
    public class ActivationCode : IEntity
    {
        public int Id { get; set; }

        public string Value { get; set; }
    }
}
