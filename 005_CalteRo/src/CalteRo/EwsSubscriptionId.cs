using System;
using System.Text;

namespace CalteRo {
    public class EwsSubscriptionId {
        /// <summary>
        /// Unique identifier of the subscription.
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// The Hub Server currently handling events for the subscription
        /// </summary>
        public string ServerName { get; private set; }


        /// <summary>
        /// The first two bytes give the UTF-8 length of the server name, low byte first. For
        /// example, 0x0C 0x00 means the next 12 bytes. Id keeps the whole input string.
        /// </summary>
        public static EwsSubscriptionId Parse(string ewsSubscriptionId) {
            if (ewsSubscriptionId == null) {
                throw new ArgumentNullException("ewsSubscriptionId");
            }

            byte[] decoded = Convert.FromBase64String(ewsSubscriptionId);
            int len = decoded[1] << 8 | decoded[0];
            string serverName = Encoding.UTF8.GetString(decoded, 2, len);

            return new EwsSubscriptionId {Id = ewsSubscriptionId, ServerName = serverName };
        }
    }
}
