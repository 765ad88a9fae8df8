/*
 * Base for event-type identifiers whose name is "Prefix-code", built once when an instance is
 * constructed. Equality and hashing use only that name, so instances of different subclasses with
 * the same name compare equal.
 */
namespace Tallerel
{
    public abstract class LogEventType
    {
        private readonly string _name;

        /// <summary>
        /// Prefix is read from the subclass during base construction: prefix "DB" with code "01"
        /// gives "DB-01".
        /// </summary>
        protected LogEventType(string code) => _name = Prefix + "-" + code;

        public abstract string Prefix { get; }

        public override bool Equals(object obj)
        {
            var eventType = obj as LogEventType;
            return eventType != null && _name == eventType._name;
        }

        public override string ToString()
        {
            return _name;
        }

        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }
    }
}
