/*
 * Plain pair of a streaming subscription's group name and id.
 */
namespace CalteRo
{
    public class StreamingSubscriptionInfo
    {
        public string SubscriptionGroup { get; set; }
        public string SubscriptionId { get; set; }
    }
}
