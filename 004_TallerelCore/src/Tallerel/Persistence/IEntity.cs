/*
 * Anything with a settable integer Id.
 */
namespace Tallerel.Persistence
{
    public interface IEntity
    {
        int Id { get; set; }
    }
}
