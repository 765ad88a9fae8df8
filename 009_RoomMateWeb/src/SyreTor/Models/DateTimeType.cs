/*
 * Classifies a time as past, current or future. Past is 0.
 */
namespace SyreTor.Models
{
    public enum DateTimeType
    {
        Past,
        Current,
        Future
    }
}
