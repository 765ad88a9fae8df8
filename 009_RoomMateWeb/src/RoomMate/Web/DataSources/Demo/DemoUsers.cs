/*
 * Fixed fictitious email addresses used as organizers of demo appointments, some of which
 * DemoAppointment also adds as default participants.
 */
using Microsoft.Exchange.WebServices.Data;

namespace RoomMate.Web.DataSources.Demo
{
    /// <summary>
    /// A set of fictitious organisers for demo rooms
    /// </summary>
    public static class DemoUsers
    {
        /// <summary>
        /// Each field is one shared static instance, so every appointment naming a user receives
        /// the same EmailAddress object.
        /// </summary>
        public static readonly EmailAddress
            Jane = new EmailAddress("Jane Smith", "jane@tallerel.com"),
            David = new EmailAddress("David Jones", "david@tallerel.com"),
            Helen = new EmailAddress("Helen Freely", "helen@tallerel.com"),
            Elizabeth = new EmailAddress("Elizabeth Owen", "elizabeth@tallerel.com"),
            Nancy = new EmailAddress("Nancy Lodder", "nancy@tallerel.com"),
            Peter = new EmailAddress("Peter Robinson", "peter@tallerel.com"),
            Margaret = new EmailAddress("Margaret Jones", "margaret@tallerel.com"),
            Jim = new EmailAddress("Jim Stanley", "jim@tallerel.com"),
            Dan = new EmailAddress("Dan Fletcher", "dan@tallerel.com"),
            Marleen = new EmailAddress("Marleen Benson", "marleen@tallerel.com"),
            Antonio = new EmailAddress("Antonio Sanchez", "antonio@tallerel.com"),
            George = new EmailAddress("George Cane", "george@tallerel.com"),
            Mary = new EmailAddress("Mary Cambell", "mary@tallerel.com"),
            Harry = new EmailAddress("Harry Williams", "harry@tallerel.com"),
            Martin = new EmailAddress("Martin Brown", "martin@tallerel.com"),
            Larry = new EmailAddress("Larry Hall", "larry@tallerel.com"),
            Charlotte = new EmailAddress("Charlotte Turner", "charlotte@tallerel.com"),
            Christian = new EmailAddress("Christian Lowe", "christian@tallerel.com"),
            Tony = new EmailAddress("Tony Baker", "tony@tallerel.com"),
            Rodney = new EmailAddress("Rodney Lee", "rodney@tallerel.com"),
            Maria = new EmailAddress("Maria Walker", "maria@tallerel.com");
    }
}
