/*
 * Base for versioned migrations: Up performs the change, using the Storage and Context this
 * assembly assigns.
 */
using Tallerel.Persistence.Xml;

namespace RoomMate.Web.Migration
{
    public abstract class MigrationBase
    {
        public abstract void Up();

        /// <summary>
        /// Reads the MigrationAttribute; a subclass without one throws IndexOutOfRangeException.
        /// </summary>
        internal int MigrationVersion => ((MigrationAttribute) GetType().GetCustomAttributes(typeof(MigrationAttribute), false)[0]).Version;

        protected internal IStorageTransformationProvider Storage { get; internal set; }

        protected internal IMigrationContext Context { get; internal set; }
    }
}
