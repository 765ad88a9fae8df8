using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Tallerel.Security
{
    /// <summary>
    /// A JSON Web Token read from its compact form (header.payload.signature). The signature is not checked:
    /// this is for reading the claims of a token that the program was given, e.g. the "appid" of an OAuth token.
    /// </summary>
    public class JsonWebToken
    {
        private JsonWebToken(IDictionary<string, object> payload)
        {
            Payload = payload;
        }

        /// <summary>The claims: strings, numbers (long/double), booleans, or nested JSON.</summary>
        public IDictionary<string, object> Payload { get; }

        public static bool TryParse(string token, out JsonWebToken result)
        {
            result = null;
            // Null or blank input fails. Exactly three parts are required, but the signature may
            // be empty: "a.b." splits into three.
            var parts = token?.Trim().Split('.');
            if (parts == null || parts.Length != 3)
            {
                return false;
            }

            try
            {
                // The header is decoded only to check that it is a JSON object; it is not kept.
                var header = DecodeJson(parts[0]);
                var payload = DecodeJson(parts[1]);
                if (header == null || payload == null)
                {
                    return false;
                }

                result = new JsonWebToken(payload);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException)
            {
                return false;
            }
        }

        private static IDictionary<string, object> DecodeJson(string base64Url)
        {
            // This maps the base64url alphabet back to base64 and restores the stripped padding.
            // Length 10 gets (4 - 10 % 4) % 4 = 2 '=' signs; length 12 gets none.
            var base64 = base64Url.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
    }
}
