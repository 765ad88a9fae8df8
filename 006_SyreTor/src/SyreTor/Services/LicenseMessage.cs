/*
 * Immutable pairing of a message type with its display text.
 */
using SyreTor.Services;

namespace SyreTor.Services
{
    public class LicenseMessage
    {
        public LicenseMessage(LicenseMessageType type, string message)
        {
            Type = type;
            Message = message;
        }

        public LicenseMessageType Type { get; private set; }
        public string Message { get; private set; }

        public override string ToString()
        {
            // A null message prints as an empty string, so callers can format it without a null
            // check.
            return Message ?? "";
        }
    }
}
