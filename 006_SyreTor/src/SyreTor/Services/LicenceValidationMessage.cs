/*
 * Pairs a license message type with its display text for validation results.
 */
using SyreTor.Services;


namespace SyreTor.Services
{
    public class LicenceValidationMessage
    {
        public LicenseMessageType MessageType { get; set; }
        public string Message { get; set; }
    }
}
