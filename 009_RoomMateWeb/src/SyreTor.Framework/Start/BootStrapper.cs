namespace RoomMate.Web
{
    /// <summary>Starts the application: called once from <see cref="MvcApplication"/>.</summary>
    public class BootStrapper
    {
        public static BootStrapper Instance { get; } = new BootStrapper();

        private BootStrapper()
        {
        }

        public void InitializeApplication()
        {
            // placeholder: the start duties (container, controller factory, routes, filters, database, jobs) come in the next step
        }
    }
}
